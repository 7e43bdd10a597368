using System;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Managers;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.Stamps.Communication;
using IxbeLor.Stamps.Managers;
using IxbeLor.Stamps.UI;
using IxbeLor.Stamps.Views;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;
using IxbeLor.Tournaments.Data.Reward;
using IxbeLor.Tournaments.Managers;
using IxbeLor.Tournaments.Views.Modals;
using UnityEngine;

namespace IxbeLor.Stamps.Controllers
{
    public class StampsPopupControllerIntent
    {
        public ActiveUserStampsData ActiveUserStampsData;
        public ActiveUserStampsData PreviousActiveUserStampsData;

        public bool BonusStampRequested;
        public string DepositPackageName;
    }

    public class StampsPopupController : NavViewControllerWithResult<StampsPopupView, StampsPopupControllerIntent, bool>
    {
        #region private ovverides

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            View.ActionClicked += OnActionClick;
        }
        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            View.ActionClicked -= OnActionClick;
        }

        #endregion

        private async void OnActionClick()
        {
            await CloseAsync();
            Complete(true);
        }
    }
}
