/*
 * Shows one slot of the offer popup: a package's background, lock, completed and price state and
 * its reward rows. It plays the slot's complete and unlock clips and reports clicks with the index
 * it was last initialized with. The owning view calls ResetState and then Initialize for each
 * package, and hides the price button after a purchase through SetActiveButton.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxbeLor.BuyToUnlockOffer.Data;
using IxbeLor.Core.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.BuyToUnlockOffer.UI
{
    public class BuyToUnlockPackItem : MonoBehaviour
    {
        private const string AvailableTextFormat = "{0}/{1} Available";
        private const string OnlyButtonTextFormat = "Only {0}";
        private const string FreeButtonTextFormat = "Free";

        private const string CompleteAnimationName = "PackItemComplete";
        private const string UnlockAnimationName = "PackItemUnlock";

        [SerializeField] private Button itemButton;
        [SerializeField] private Image background;
        [SerializeField] private Animation itemAnimation;
        [SerializeField] private TextMeshProUGUI mockButtonText;
        [SerializeField] private List<BuyToUnlockPackItemReward> rewards;

        [SerializeField] private GameObject plus;
        [SerializeField] private GameObject lockImage;
        [SerializeField] private GameObject mockButton;
        [SerializeField] private GameObject completeIcon;
        [SerializeField] private GameObject tooltip;
        [SerializeField] private GameObject particlesParent;

        /// <summary>
        /// Starts with an empty handler so it can be invoked without a null check.
        /// </summary>
        public event Action<int> ItemClicked = _ => { };

        /// <summary>
        /// Set by Initialize and sent with every click, so a slot reports whatever index it was
        /// last given.
        /// </summary>
        private int _itemIndex;

        /// <summary>
        /// Added on enable and removed on disable, so re-enabling does not register the listener
        /// twice.
        /// </summary>
        private void OnEnable()
        {
            SubscribeToUiEvents();
        }

        private void OnDisable()
        {
            UnsubscribeFromUiEvents();
        }

        private void SubscribeToUiEvents()
        {
            itemButton.onClick.AddListener(OnItemClicked);
        }

        private void UnsubscribeFromUiEvents()
        {
            itemButton.onClick.RemoveListener(OnItemClicked);
        }

        /// <summary>
        /// Hides every reward row, the plus sign and particles and shows the price button again, so
        /// rows from an earlier package do not remain when Initialize turns on only the rows it
        /// needs.
        /// </summary>
        public void ResetState()
        {
            plus.SetActive(false);
            particlesParent.SetActive(false);

            SetActiveButton(true);

            completeIcon.transform.localScale = Vector3.one;

            foreach (var reward in rewards)
            {
                reward.rootObject.SetActive(false);
            }
        }

        public void Initialize(BuyToUnlockData.DepositPackage depositPackage, int itemIndex)
        {
            _itemIndex = itemIndex;

            background.sprite = depositPackage.BackgroundAsset;

            completeIcon.SetActive(depositPackage.IsCompleted);
            mockButton.SetActive(!depositPackage.IsCompleted);
            lockImage.SetActive(depositPackage.IsLocked);

            if (!depositPackage.IsCompleted)
            {
                // Free packages read Free; others show the cash reward amount formatted into the
                // Only text.
                mockButtonText.text = depositPackage.IsFree
                    ? FreeButtonTextFormat
                    : string.Format(OnlyButtonTextFormat, Tournaments.Data.RewardType.Cash
                        .GetHumanizedBalanceAmountText(depositPackage.Rewards
                            .Find(r => r.RewardType == Tournaments.Data.RewardType.Cash)
                            .Amount, false, 0f, true));
            }

            // The plus sign appears only when the package has more than one reward.
            plus.SetActive(depositPackage.Rewards.Count > 1);

            for (int i = 0; i < depositPackage.Rewards.Count; i++)
            {
                var packageReward = depositPackage.Rewards[i];

                // Each package reward is matched to the serialized row of the same type; the first
                // goes to the front and the rest to the back, so rows follow the package's order,
                // e.g. [Cash, Xp] puts Cash before Xp.
                var itemReward = rewards.Find(r => r.rewardType == packageReward.RewardType);

                itemReward.rootObject.SetActive(true);

                if (i > 0)
                {
                    itemReward.rootObject.transform.SetAsLastSibling();
                }
                else
                {
                    itemReward.rootObject.transform.SetAsFirstSibling();
                }

                itemReward.amountText.text = itemReward.rewardType
                    .GetHumanizedBalanceAmountText(packageReward.Amount, itemReward.isIconNeeded, 0f, false);
            }
        }

        /// <summary>
        /// Toggles rather than sets, so the view calls it once to show and once to hide the
        /// tooltip.
        /// </summary>
        public void ChangeTooltipState()
        {
            tooltip.SetActive(!tooltip.activeSelf);
        }

        private void OnItemClicked()
        {
            ItemClicked.Invoke(_itemIndex);
        }

        public async Task PlayCompleteAnimation()
        {
            await itemAnimation.PlayAsync(CompleteAnimationName);
        }

        public async Task PlayUnlockAnimation()
        {
            await itemAnimation.PlayAsync(UnlockAnimationName);
        }

        public void SetActiveButton(bool value)
        {
            mockButton.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Serialized binding of one reward row to a reward type; isIconNeeded is passed to the amount
    /// formatter.
    /// </summary>
    [Serializable]
    public class BuyToUnlockPackItemReward
    {
        public Tournaments.Data.RewardType rewardType;
        public GameObject rootObject;
        public TextMeshProUGUI amountText;
        public bool isIconNeeded;
    }
}
