/*
 * Popup that closes itself when its animation returns to Idle. Initialize starts polling the
 * animator, and OnClose is raised for a listener to remove the popup.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using UnityEngine;

namespace IxbeLor.VIP.Views
{
    public class VipBattlePassPrizeCollectPopupView : NavView<EmptyIntent>
    {
        private static readonly int IdleStateNameId = Animator.StringToHash("Idle");
        
        public event Action OnClose = () => { };

        /// <summary>
        /// async void means Initialize returns to its caller before polling finishes.
        /// </summary>
        public override async void Initialize()
        {
            base.Initialize();
            await AsyncCheckAnimationStateAndClosePopup();
        }

        private async Task AsyncCheckAnimationStateAndClosePopup()
        {
            // After an initial 200 ms, layer 0 is checked every 100 ms. The first Idle state
            // raises OnClose once. If the animator stops being in a valid state first, the loop
            // exits without raising OnClose.
            await Task.Delay(200);

            while (animator.IsAnimatorInValidState())
            {
                if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == IdleStateNameId)
                {
                    OnClose();
                    break;
                }

                await Task.Delay(100);
            }
        }
    }
}
