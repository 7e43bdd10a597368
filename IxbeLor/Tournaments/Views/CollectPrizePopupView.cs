/*
 * Shows the prizes waiting to be collected across the intent's tournaments. Initialize splits the
 * combined reward into a cash part and a virtual-currency part, chooses one of three layouts (cash
 * only, virtual only, or both), and fills in the matching amount texts and the tournament count.
 * The collect button raises CollectAllClicked, and the close button calls the base Close. Each
 * listener added in SubscribeToUiEvents is removed again in UnsubscribeFromUiEvents.
 */
using System;
using UnityEngine;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Tournaments.Controllers;
using IxbeLor.Tournaments.Data;
using TMPro;
using UnityEngine.UI;

namespace IxbeLor.Tournaments.Views
{
    public class CollectPrizePopupView : NavView<CollectPrizePopupIntent>
    {
        /// <summary>
        /// Chosen in Initialize by the tournament count; the plural form takes the count as its {0}
        /// argument.
        /// </summary>
        private const string SingleTournament = "In 1 tournament";
        private const string PluralTournament = "In {0} tournaments";

        [Header("Backgrounds")]
        [SerializeField] private GameObject cashBackground;
        [SerializeField] private GameObject virtualBackground;
        [SerializeField] private GameObject dualBackground;

        [Header("Single Prize")]
        [SerializeField] private TextMeshProUGUI singlePrizeTextCash;
        [SerializeField] private TextMeshProUGUI singlePrizeTextVirtual;

        [Header("Dual Prize")]
        [SerializeField] private GameObject dualPrizeContainer;
        [SerializeField] private TextMeshProUGUI cashDualPrizeText;
        [SerializeField] private TextMeshProUGUI virtualDualPrizeText;

        [Header("Description")]
        [SerializeField] private TextMeshProUGUI tournamentsAmount;

        [Header("UI Buttons")]
        [SerializeField] private Button collectButton;
        [SerializeField] private Button closeButton;

        /// <summary>
        /// Starts with an empty delegate, so raising it with no subscribers does not throw.
        /// </summary>
        public event Action CollectAllClicked = delegate { };

        public override void Initialize()
        {
            var (cash, virtualCurrency) = Intent.TournamentsToClaim.SplitRewardToInner();

            // A part counts as absent when it is zero or less. For example, cash 5 and virtual 0
            // shows only the cash layout. If both parts are zero or less, both single flags are
            // true and isDualPrize is false, so the cash and virtual layouts are switched on
            // together.
            var isOnlyCashPrize = virtualCurrency <= decimal.Zero;
            var isOnlyVirtualPrize = cash <= decimal.Zero;
            var isDualPrize = !isOnlyCashPrize && !isOnlyVirtualPrize;

            cashBackground.SetActive(isOnlyCashPrize);
            virtualBackground.SetActive(isOnlyVirtualPrize);
            dualBackground.SetActive(isDualPrize);
            
            singlePrizeTextCash.gameObject.SetActive(isOnlyCashPrize);
            singlePrizeTextVirtual.gameObject.SetActive(isOnlyVirtualPrize);
            dualPrizeContainer.SetActive(isDualPrize);
            
            // Each text is set only when its layout is active; hidden texts keep whatever they
            // held before.
            if (isOnlyCashPrize)
                singlePrizeTextCash.text = RewardType.Cash.GetHumanizedBalanceAmountText(cash, true, 0f, true);
            
            if (isOnlyVirtualPrize)
                singlePrizeTextVirtual.text = RewardType.VirtualCurrency.GetHumanizedBalanceAmountText(virtualCurrency, true, 0f, true);

            if (isDualPrize)
            {
                cashDualPrizeText.text = RewardType.Cash.GetHumanizedBalanceAmountText(cash, true, 0f, true);
                virtualDualPrizeText.text = RewardType.VirtualCurrency.GetHumanizedBalanceAmountText(virtualCurrency, true, 0f, true);
            }
            
            // Any count of 1 or less, including 0, gives the singular text; a count of 3 gives "In
            // 3 tournaments".
            tournamentsAmount.text = Intent.TournamentsToClaim.Count > 1
                ? string.Format(PluralTournament, Intent.TournamentsToClaim.Count)
                : SingleTournament;
        }

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            collectButton.onClick.AddListener(OnCollectAllClicked);
            closeButton.onClick.AddListener(Close);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            collectButton.onClick.RemoveListener(OnCollectAllClicked);
            closeButton.onClick.RemoveListener(Close);
        }

        private void OnCollectAllClicked()
        {
            CollectAllClicked();
        }
    }
}
