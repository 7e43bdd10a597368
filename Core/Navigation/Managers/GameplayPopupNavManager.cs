/*
 * Gives the scene access to showing, closing and checking popups through the NavManager base, with
 * awaitable overloads that return a popup controller's result. The first instance to wake becomes
 * the static Instance, and later ones do not replace it. Info popups are not shown directly: they
 * go to the alert queue so they appear one after another.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Alert.Popups;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using UnityEngine;

namespace Core.Navigation.Managers
{
    public class GameplayPopupNavManager : NavManager
    {
        public static GameplayPopupNavManager Instance { get; private set; }
        
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }
        
        public void ShowPopup<T>(object intent) where T : BaseViewController
        {
            ShowViewForController<T>(intent);
        }

        public void ShowPopup<T>() where T : BaseViewController
        {
            ShowViewForController<T>();
        }

        /// <summary>
        /// The overloads without a token pass CancellationToken.None. All four end in the base
        /// class's ShowAndWaitResult.
        /// </summary>
        public async Task<TResult> ShowPopupAndWaitResultAsync<T, TResult>(object intent)
            where T : ViewControllerWithResult<TResult>
        {
            return await ShowPopupAndWaitResultAsync<T, TResult>(intent, CancellationToken.None);
        }

        public async Task<TResult> ShowPopupAndWaitResultAsync<T, TResult>()
            where T : ViewControllerWithResult<TResult>
        {
            return await ShowPopupAndWaitResultAsync<T, TResult>(CancellationToken.None);
        }

        public async Task<TResult> ShowPopupAndWaitResultAsync<T, TResult>(object intent, CancellationToken cancellationToken)
            where T : ViewControllerWithResult<TResult>
        {
            return await ShowAndWaitResult<T, TResult>(intent, cancellationToken);
        }

        public async Task<TResult> ShowPopupAndWaitResultAsync<T, TResult>(CancellationToken cancellationToken)
            where T : ViewControllerWithResult<TResult>
        {
            return await ShowAndWaitResult<T, TResult>(cancellationToken);
        }

        public void ClosePopup<T>() where T : BaseViewController
        {
            GetViewController<T>().Close();
        }

        public bool IsPopupVisibleOnScreen<T>() where T : BaseViewController
        {
            return GetViewController<T>().IsVisibleOnScreen;
        }
        
        public bool IsAnyPopupVisibleOnScreen()
        {
            // Checks every controller in the base class's viewControllers list, so a visible popup
            // of any type counts.
            return viewControllers.Any(baseViewController => baseViewController.IsVisibleOnScreen == true);
        }
        
        public void ShowInfoPopup(
            string titleText, 
            string mainText, 
            string buttonText, 
            System.Action actionClicked, 
            bool isNeedToShowClose = true, 
            System.Action closeClicked = null)
        {
            // Because this goes through the alert queue rather than ShowPopup, a second info popup
            // waits until the first is dismissed with its accept or close button. The close button
            // is shown by default. closeClicked may be null, because the queue's wrapper invokes
            // handlers only when they are set.
            GameplayAlertPopupQueueManager.Instance.Show(new AlertPopupIntent
            {
                TitleText = titleText,
                DescriptionText = mainText,
                AcceptButtonText = buttonText,
                AcceptClicked = actionClicked,
                CloseClicked = closeClicked,
                EnableCloseButton = isNeedToShowClose
            });
        }
    }
}
