/*
 * Defines the input for the stamps popup and declares its controller, which returns a bool. The
 * intent holds the current and the previous stamps snapshot, so the view can animate from the old
 * collected count to the new one. It also holds a bonus-stamp flag and the deposit package name.
 */
using System;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Data;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.Stamps.Communication;
using IxbeLor.Stamps.Managers;
using IxbeLor.Stamps.UI;
using IxbeLor.Stamps.Views;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;
using static IxbeLor.Tournaments.Data.Reward;
using IxbeLor.Tournaments.Managers;
using UnityEngine;

namespace IxbeLor.Stamps.Controllers
{
    public class StampsPopupControllerIntent
    {
        public ActiveUserStampsData ActiveUserStampsData;
        /// <summary>
        /// Snapshot taken before the latest store; the view draws the card from it before
        /// animating.
        /// </summary>
        public ActiveUserStampsData PreviousActiveUserStampsData;

        /// <summary>
        /// Set when more than one stamp was gained at once; the view clears it after playing the
        /// extra stamp animation.
        /// </summary>
        public bool BonusStampRequested;
        public string DepositPackageName;
    }

    public partial class StampsPopupController : NavViewControllerWithResult<StampsPopupView, StampsPopupControllerIntent, bool>
    {
    }
}
