/*
 * Navigation manager for currency animations, reached through a static instance: it reports
 * whether any of its controllers is on screen, and shows a result-producing controller by type and
 * awaits its result, with or without a cancellation token.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace IxbeLor.Core.Navigation
{
    public class CurrencyAnimationNavManager : NavManager
    {
        public static CurrencyAnimationNavManager Instance { get; private set; }

        private void Awake()
        {
            // Only the first instance to wake up becomes Instance; later ones are left in place
            // but not registered.
            if (Instance == null)
            {
                Instance = this;
            }
        }        
   
        public bool IsAnyAnimationsVisibleOnScreen()
        {
            // An animation counts as visible only between its load-finished and unload-started
            // hooks, so one still playing its open animation is not counted; an empty list gives
            // false.
            return viewControllers.Any(baseViewController => baseViewController.IsVisibleOnScreen);
        }

        // ReSharper disable once UnusedMethodReturnValue.Global
        public async Task<TResult> ShowCurrencyAnimationAsync<T, TResult>(object intent)
            where T : ViewControllerWithResult<TResult>
        {
            return await ShowCurrencyAnimationAsync<T, TResult>(intent, CancellationToken.None);
        }

        // ReSharper disable once UnusedMethodReturnValue.Global
        // ReSharper disable once MemberCanBePrivate.Global
        public async Task<TResult> ShowCurrencyAnimationAsync<T, TResult>(object intent, CancellationToken token)
            where T : ViewControllerWithResult<TResult>
        {
            return await ShowAndWaitResult<T, TResult>(intent, token);
        }
    }
}
