/*
 * Implements the OutOfCash command: executing it awaits the out-of-cash popup sequence on the
 * lazily created ordering manager, passing the app-close cancellation token and a 3000 ms timeout.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Commands;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using IxbeLor.RemoteSettings.OutOfCashPopupOrdering;
using UnityEngine;

namespace IxbeLor.DepositingCash.Commands
{
    public class OutOfCashCommand : ICommand
    {
        /// <summary>
        /// Milliseconds, passed as the second argument of StartPopupSequence.
        /// </summary>
        private const int HideScreenTimeOutMils = 3000;
        public CommandType CommandType => CommandType.OutOfCash;
        public async Task ExecuteAsync()
        {
            await IxbeLor.Core.Common.LazySingleton<OutOfCashPopupOrderingManager>.Instance.StartPopupSequence(GameServiceManager.Instance.AppCloseCT, HideScreenTimeOutMils);
        }
    }
}
