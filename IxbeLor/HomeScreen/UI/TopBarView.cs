/*
 * Displays the virtual currency and cash balances and the XP level with its progress, and turns
 * four button clicks into events. Each setter takes update data prepared elsewhere. With forceSet
 * the current value is written directly; otherwise an animation controller is started. Currency
 * animations are fired and forgotten with the app-close cancellation token, so the setter returns
 * before they finish.
 */
using System;
using IxbeLor.CurrencyAnimation.Data;
using IxbeLor.Managers;
using UnityEngine;
using UnityEngine.UI;
using IxbeLor.Core.UI;
using IxbeLor.Core.Extensions;

namespace IxbeLor.HomeScreen.UI
{
    public class TopBarView : MonoBehaviour
    {
        [SerializeField] private CurrencyBalanceController virtualCurrencyBalance;
        [SerializeField] private CurrencyBalanceController cashBalance;
        [SerializeField] private ProgressionValueAnimationController progressionValue;

        [SerializeField] private Button progressButton;
        [SerializeField] private Button virtualButton;
        [SerializeField] private Button cashButton;
        [SerializeField] private Button menuButton;

        public event Action CashClicked = () => { };
        public event Action VirtualClicked = () => { };
        public event Action MenuClicked = () => { };
        public event Action ProgressClicked = () => { };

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
            cashButton.onClick.AddListener(OnCashClicked);
            virtualButton.onClick.AddListener(OnVirtualClicked);
            menuButton.onClick.AddListener(OnMenuClicked);
            progressButton.onClick.AddListener(OnProgressClicked);
        }

        private void UnsubscribeFromUiEvents()
        {
            cashButton.onClick.RemoveListener(OnCashClicked);
            virtualButton.onClick.RemoveListener(OnVirtualClicked);
            menuButton.onClick.RemoveListener(OnMenuClicked);
            progressButton.onClick.RemoveListener(OnProgressClicked);
        }

        /// <summary>
        /// With forceSet only CurrentAmount is used; the rest of the update data matters only on
        /// the animated path.
        /// </summary>
        public void SetVirtualCurrencyAmount(CurrencyUpdateData virtualData, bool forceSet)
        {
            if (forceSet)
            {
                virtualCurrencyBalance.SetValueWithoutAnim(virtualData.CurrentAmount);
                return;
            }

            // The animation is not awaited, so FireAndForget lets it run on after this method
            // returns. GameServiceManager's AppCloseCT is passed as its cancellation token.
            virtualCurrencyBalance.AnimateProgress(virtualData, 10,
                GameServiceManager.Instance.AppCloseCT).FireAndForget();
        }

        public void SetCashAmount(CurrencyUpdateData cashData, bool forceSet)
        {
            if (forceSet)
            {
                cashBalance.SetValueWithoutAnim(cashData.CurrentAmount);
                return;
            }

            cashBalance.AnimateProgress(cashData, 10, GameServiceManager.Instance.AppCloseCT).FireAndForget();
        }

        /// <summary>
        /// The forced path shows the level as text and sets the bar from CurrentXpPercentage; for
        /// example, level 7 becomes "7".
        /// </summary>
        public void SetProgress(XpUpdateData xpData, bool forceSet)
        {
            if (forceSet)
            {
                progressionValue.SetValueWithoutAnim($"{xpData.CurrentLevel}", xpData.CurrentXpPercentage);
                return;
            }

            // Started with the same 10 as the currency animations, but with no cancellation token
            // and no FireAndForget chain.
            progressionValue.AnimateProgress(xpData, 10);
        }

        /// <summary>
        /// The events start with empty handlers, so they are called directly without a null check.
        /// </summary>
        private void OnCashClicked()
        {
            CashClicked();
        }

        private void OnProgressClicked()
        {
            ProgressClicked();
        }

        private void OnVirtualClicked()
        {
            VirtualClicked();
        }

        private void OnMenuClicked()
        {
            MenuClicked();
        }
    }
}
