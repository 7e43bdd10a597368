/*
 * Shows the offer popup: it applies header and timer sprites from the intent, fills the serialized
 * slot items from the package list and relays close, slot and input blocker clicks as events for
 * the controller. It also plays shuffle and idle clips over the slots, switches the animator
 * culling mode on request and shows a timed tooltip behind an input blocker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.BuyToUnlockOffer.Data;
using IxbeLor.BuyToUnlockOffer.UI;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.BuyToUnlockOffer.Views
{
    public class BuyToUnlockOfferPopupViewIntent
    {
        public DateTime EndAt;
        public List<BuyToUnlockData.DepositPackage> Packages;
        public BuyToUnlockData.Assets Assets;
    }

    public class BuyToUnlockOfferPopupView : NavView<BuyToUnlockOfferPopupViewIntent>
    {
        private const string BuyToUnlockOfferShuffleAnimName = "BuyToUnlockOfferShuffle";
        private const string BuyToUnlockOfferIdleAnimName = "BuyToUnlockOfferIdle";

        [SerializeField] private Image offerName;
        [SerializeField] private Image offerNameBg;
        [SerializeField] private Image timerBg;
        [SerializeField] private TimerView timerView;
        [SerializeField] private List<BuyToUnlockPackItem> items;
        [SerializeField] private Button closeButton;
        [SerializeField] private Button inputBlocker;

        /// <summary>
        /// Legacy Animation that plays the shuffle and idle clips across the slots.
        /// </summary>
        [Header("Animations")]
        [SerializeField] private Animation itemsAnimation;

        /// <summary>
        /// Events start with empty handlers so they can be invoked without null checks.
        /// </summary>
        public event Action CloseClicked = () => { };
        public event Action<int> ItemClicked = _ => { };
        public event Action InputBlockerClicked = () => { };

        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();

            closeButton.onClick.AddListener(OnCloseClicked);
            inputBlocker.onClick.AddListener(OnInputBlockerClicked);

            foreach (var packView in items)
            {
                packView.ItemClicked += OnItemClicked;
            }
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();

            closeButton.onClick.RemoveListener(OnCloseClicked);
            inputBlocker.onClick.RemoveListener(OnInputBlockerClicked);

            foreach (var packView in items)
            {
                packView.ItemClicked -= OnItemClicked;
            }
        }

        /// <summary>
        /// Returns the animator to AlwaysAnimate, undoing a CullUpdateTransforms setting left from
        /// a purchase animation.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();

            SetCullingStateToAlways();
        }

        public override void Initialize()
        {
            offerName.sprite = Intent.Assets.HeaderTitle;
            offerNameBg.sprite = Intent.Assets.Header;
            timerBg.sprite = Intent.Assets.Timer;

            UpdatePackages();

            // The timer receives the close handler, so it can raise CloseClicked the same way the
            // close button does.
            timerView.Init(Intent.EndAt, OnCloseClicked, null);
        }

        public void SetCullingStateToAlways()
        {
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        }

        public void SetCullingStateToUpdateTransform()
        {
            animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
        }

        public async Task PlayCompleteAnimation(int itemIndex)
        {
            await items[itemIndex].PlayCompleteAnimation();
        }

        /// <summary>
        /// Indexes past the last slot are ignored, so the controller can ask for the slot after the
        /// last one.
        /// </summary>
        public async Task PlayUnlockAnimation(int itemIndex)
        {
            if (itemIndex < items.Count)
            {
                await items[itemIndex].PlayUnlockAnimation();
            }
        }

        public async Task ShuffleItemsAnimation()
        {
            await itemsAnimation.PlayAsync(BuyToUnlockOfferShuffleAnimName);
        }

        public async Task ResetShuffledItemsAnimation()
        {
            await itemsAnimation.PlayAsync(BuyToUnlockOfferIdleAnimName);
        }

        /// <summary>
        /// A null package list updates nothing and a null or empty skip list updates all; packages
        /// beyond the slot count are not shown, and slots beyond the package count keep their
        /// previous content.
        /// </summary>
        public void UpdatePackages(int[] skipIndexes = null)
        {
            for (int i = 0; i < (Intent.Packages?.Count ?? 0); i++)
            {
                if (skipIndexes.IsNullOrEmpty() || !skipIndexes.Contains(i))
                {
                    if (i >= items.Count)
                    {
                        break;
                    }

                    items[i].ResetState();
                    items[i].Initialize(Intent.Packages[i], i);
                }
            }
        }

        /// <summary>
        /// Shows the input blocker and toggles the tooltip on, then waits 5000 ms; on timeout or
        /// cancellation it hides the blocker and toggles the tooltip off again.
        /// </summary>
        public async void ShowTooltip(CancellationToken ct, int itemIndex)
        {
            try
            {
                inputBlocker.gameObject.SetActive(true);
                items[itemIndex].ChangeTooltipState();

                await Task.Delay(5000, ct);
                if (!ct.IsCancellationRequested)
                {
                    inputBlocker.gameObject.SetActive(false);
                    items[itemIndex].ChangeTooltipState();
                }
            }
            catch (OperationCanceledException e)
            {
                inputBlocker.gameObject.SetActive(false);
                items[itemIndex].ChangeTooltipState();

                // Cancellation arriving once the application has stopped playing, as through the
                // app-close token, is also logged as an error.
                if (!Application.isPlaying)
                {
                    Debug.LogError("Trying to hide input blocked in dead application " + e.Message);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                throw;
            }
        }

        private void OnItemClicked(int itemIndex)
        {
            ItemClicked.Invoke(itemIndex);
        }

        private void OnCloseClicked()
        {
            CloseClicked.Invoke();
        }

        private void OnInputBlockerClicked()
        {
            // The blocker is hidden here, before the controller cancels the tooltip token; the
            // cancellation path then toggles the tooltip off.
            inputBlocker.gameObject.SetActive(false);
            InputBlockerClicked.Invoke();
        }

        public void HideButton(int itemIndex)
        {
            items[itemIndex].SetActiveButton(false);
        }
    }
}
