/*
 * Out-of-cash sequence node for the keep-playing offer. It can execute only when a tournament
 * template id is stored. When asked to execute, it tries the offer popup and returns filters only
 * if the popup reports true, which the code names a purchase.
 */
using System.Threading.Tasks;
using IxbeLor.Configuration;
using IxbeLor.Core.Data;
using IxbeLor.Core.Common;
using IxbeLor.DepositingCash.Managers;
using IxbeLor.RemoteSettings.PopupOrdering;
using UnityEngine;

namespace IxbeLor.RemoteSettings.OutOfCashPopupOrdering
{
    [CreateAssetMenu(fileName = "KeepPlayingOfferNode", menuName = "OutOfCashSequenceNodes/KeepPlayingOfferNode")]
    public class KeepPlayingOfferNode : OutOfCashSequenceNode
    {
        public override OutOfCashPopUpType PopupType => OutOfCashPopUpType.KeepPlayingOfferNode;
        /// <summary>
        /// This compares against string.Empty, so a null id also counts as executable.
        /// </summary>
        public override bool CanExecute => Preferences.Instance.TournamentTemplateIdForKeepPlayingOffer != string.Empty;

        public override async Task<SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>> Execute(bool execute, int hideScreenTimeOutMils)
        {
            var purchased = false;

            // There is no preload wait and no screen blocker here, so hideScreenTimeOutMils is not
            // used.
            if (execute)
                purchased = await DepositPackageManager.Instance.TryToShowKeepPlayingOfferPopup();

            // The first argument is always true. Filters are passed only when the popup returned
            // true; otherwise the value is null.
            return new SequenceNodeResult<OutOfCashPopUpType, SequenceNodeFilter<OutOfCashPopUpType>>(true, purchased ? filters : null);
        }
    }
}
