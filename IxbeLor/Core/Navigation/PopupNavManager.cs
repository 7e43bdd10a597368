/*
 * Navigation manager for popups, reached through a static instance: it shows a popup controller by
 * type with or without an intent, optionally awaiting its result with or without a cancellation
 * token, closes a popup, and reports visibility for one popup or for any. Simple info messages
 * bypass the controller list and go through the alert popup queue manager instead.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Alert.Managers;
using IxbeLor.Alert.Popups;
using IxbeLor.Core.Common;
using UnityEngine;

namespace IxbeLor.Core.Navigation
{
    public class PopupNavManager : NavManager
    {
        public static PopupNavManager Instance { get; private set; }
        
        private void Awake()
        {
            // Only the first awakened instance becomes Instance; later ones do not replace it.
            if (Instance == null)
            {
                Instance = this;
            }
        }

        // Base methods
        public void ShowPopup<T>(object intent) where T : BaseViewController
        {
            ShowViewForController<T>(intent);
        }

        public void ShowPopup<T>() where T : BaseViewController
        {
            ShowViewForController<T>();
        }

        public async Task<TResult> ShowPopupAndWaitResultAsync<T, TResult>(object intent)
            where T : ViewControllerWithResult<TResult>
        {
            // The overloads without a token pass CancellationToken.None, so callers of these
            // cannot cancel the wait.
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

        public void ClosePopup<T>()
            where T : BaseViewController
        {
            GetViewController<T>().Close();
        }

        public bool IsPopupVisibleOnScreen<T>() where T : BaseViewController
        {
            // False while the show animation plays and again from the moment closing starts,
            // because the flag is set only between load-finished and unload-started; throws if no
            // controller of type T is registered.
            return GetViewController<T>().IsVisibleOnScreen;
        }
        
        public bool IsAnyPopupVisibleOnScreen()
        {
            // An empty list returns false.
            foreach (var viewController in viewControllers)
            {
                if (viewController.IsVisibleOnScreen)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The parameters map one to one onto AlertPopupIntent fields; isNeedToShowClose defaults
        /// to true and closeClicked to null.
        /// </summary>
        public void ShowInfoPopup(string titleText, string mainText, string buttonText, Action actionClicked, bool isNeedToShowClose = true, Action closeClicked = null)
        {
            LazySingleton<AlertPopupQueueManager>.Instance.Show<AlertPopupIntent>(new AlertPopupIntent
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
