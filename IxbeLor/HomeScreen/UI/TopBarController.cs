/*
 * Relays the top bar's four click events from TopBarView to listeners outside it and pushes fresh
 * values to the view. The Set methods read current data from the wallet and progression managers
 * at call time and hand it to the view. The view then either sets the value at once or animates,
 * depending on forceSet.
 */
using System;
using IxbeLor.Core.Common;
using IxbeLor.HomeScreen.UI;
using UnityEngine;

namespace IxbeLor.HomeScreen.UI
{
    public class TopBarController : MonoBehaviour
    {
        [SerializeField] private TopBarView view;

        /// <summary>
        /// Each event starts with an empty handler, so the relay methods can Invoke with no
        /// listeners. Subscriptions to the view are made in OnEnable and undone in OnDisable.
        /// </summary>
        public event Action VirtualCurrencyClicked = () => { };
        public event Action CashClicked = () => { };
        public event Action MenuClicked = () => { };
        public event Action ProgressClicked = () => { };

        private void OnEnable()
        {
            view.VirtualClicked += OnVirtualCurrencyClicked;
            view.CashClicked += OnCashClicked;
            view.MenuClicked += OnMenuClicked;
            view.ProgressClicked += OnProgressClicked;
        }

        private void OnDisable()
        {
            view.VirtualClicked -= OnVirtualCurrencyClicked;
            view.CashClicked -= OnCashClicked;
            view.MenuClicked -= OnMenuClicked;
            view.ProgressClicked -= OnProgressClicked;
        }

        private void OnVirtualCurrencyClicked()
        {
            VirtualCurrencyClicked.Invoke();
        }

        private void OnCashClicked()
        {
            CashClicked.Invoke();
        }

        private void OnProgressClicked()
        {
            ProgressClicked.Invoke();
        }

        private void OnMenuClicked()
        {
            MenuClicked.Invoke();
        }

        /// <summary>
        /// With forceSet true the view shows the amount immediately; with false it animates toward
        /// it.
        /// </summary>
        public void SetVirtualCurrencyAmount(bool forceSet)
        {
            view.SetVirtualCurrencyAmount(LazySingleton<UserWallet.Managers.UserWalletManager>.Instance.GetVirtualUpdateData(), forceSet);
        }

        public void SetCashAmount(bool forceSet)
        {
            view.SetCashAmount(LazySingleton<UserWallet.Managers.UserWalletManager>.Instance.GetCashUpdateData(), forceSet);
        }

        /// <summary>
        /// XP data comes from the progression manager rather than the wallet but follows the same
        /// forceSet rule.
        /// </summary>
        public void SetProgress(bool forceSet)
        {
            view.SetProgress(LazySingleton<Progression.Managers.ProgressionManager>.Instance.GetXpUpdateData(), forceSet);
        }
    }
}
