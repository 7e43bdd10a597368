/*
 * Base controller for home screen tabs: subclasses supply LoadTabContent, and this class decides
 * from the controller intent whether a show is a startup preload or a normal update. It then
 * either fully shows the view or re-initializes it in place. The last loaded view intent is kept
 * so that a normal update can skip rebuilding when IsEqual reports unchanged content.
 * LoadTabException failures go to ErrorHandler with a retry that repeats the same update, and
 * login updates from UserManager also trigger a normal update.
 */
using System;
using System.Threading.Tasks;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using IxbeLor.Managers;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.User.Managers;
using UnityEngine;

namespace IxbeLor.HomeScreen.Naviagtion
{
    public class HomeScreenTabIntent
    {
        public Action OnPostInitializeOnStartup;
        public Action OnPostInitialize;
        /// <summary>
        /// Defaults to (true, false), which is not a preload, so Show takes the normal update path.
        /// </summary>
        public PreloadTabStatus PreloadTabStatus = new PreloadTabStatus(true, false);
    }

    public abstract class HomeScreenTabViewController<TV, TViewIntent> : NavViewController<TV, HomeScreenTabIntent, TViewIntent> 
        where TV : HomeScreenTabNavView<TViewIntent> 
        where TViewIntent : BaseTabViewIntent, new()
    {
        /// <summary>
        /// Intent from the last successful load, compared through IsEqual on the next update; it is
        /// null until the first load.
        /// </summary>
        private TViewIntent _prevViewIntent;
        /// <summary>
        /// Thrown by LoadTabContent implementations to carry a server error and an event source up
        /// to the error dialog with retry.
        /// </summary>
        protected class LoadTabException : Exception
        {
            public InternalError Error { get; }
            public string SourceForEvents { get; }
            
            public LoadTabException(InternalError error, string sourceForEvents)
            {
                Error = error;
                SourceForEvents = sourceForEvents;
            }
        }
        
        protected abstract Task<TViewIntent> LoadTabContent(bool isStartupFlow);
        
        /// <summary>
        /// Called as ShowView preparation
        /// If something needs to be reset before calling Initialize.
        /// </summary>
        protected override void OnViewLoadStarted()
        {
            View.ResetState();
        }

        protected override void OnViewLoadFinished()
        {
            base.OnViewLoadFinished();
            View.Initialize();
        }

        protected override void SubscribeToEvents()
        {
            base.SubscribeToEvents();
            UserManager.Instance.OnUserInfoUpdatedOnLogin += OnInfoUpdatedOnLogin;
        }

        protected override void UnsubscribeFromEvents()
        {
            base.UnsubscribeFromEvents();
            UserManager.Instance.OnUserInfoUpdatedOnLogin -= OnInfoUpdatedOnLogin;
        }

        protected virtual void OnInfoUpdatedOnLogin()
        {
            UpdateTabContent().FireAndForget("OnLoggedIn");
        }

        public override void Show(object intent)
        {
            // The controller intent must be set before Intent is read below. Both paths start
            // without being awaited.
            SetControllerIntent(intent);

            if (Intent.PreloadTabStatus.IsPreload)
            {
                UpdateTabContentOnStartup(Intent.PreloadTabStatus.IsActiveTab).FireAndForget();
            }
            else
            {
                UpdateTabContent().FireAndForget();
            }
        }

        /// <summary>
        /// With isActiveTab the view is shown normally. Otherwise it is prepared out of sight by
        /// setting its intent, resetting and initializing, without ShowView.
        /// OnPostInitializeOnStartup runs only after success; a LoadTabException retries the same
        /// preload, and other exceptions are only logged.
        /// </summary>
        protected virtual async Task UpdateTabContentOnStartup(bool isActiveTab)
        {
            try
            {
                TViewIntent loadedTabContent = await LoadTabContent(true);
                _prevViewIntent = loadedTabContent;

                if (isActiveTab)
                {
                    Debug.Log($"TAB STATUS: {GetType().Name} Preloaded as start HomeScreenTab");
                    ShowView(loadedTabContent);
                }
                else
                { 
                    Debug.Log($"TAB STATUS: {GetType().Name} Preloaded");
                    View.SetIntent(loadedTabContent);
                    View.ResetState();
                    View.Initialize();
                }
                
                Intent.OnPostInitializeOnStartup?.Invoke();
            }
            catch (LoadTabException errInfo)
            {
                Debug.LogError(errInfo);
                ErrorHandler.HandleError(errInfo.Error, () =>
                {
                    UpdateTabContentOnStartup(isActiveTab).FireAndForget();
                }, null, errInfo.SourceForEvents);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }
        
        /// <summary>
        /// When a user clicks on a tab, this method is called and the necessary data is loaded.
        /// </summary>
        /// <returns>True if the user sees new content</returns>
        protected virtual async Task<bool> UpdateTabContent()
        {
            try
            {
                TViewIntent loadedTabContent = await LoadTabContent(false);
                // For EmptyTabIntent, IsEqual is false, so this is always true. For an intent that
                // reports equal content, a hidden tab just becomes visible again instead of being
                // rebuilt.
                bool isNeedShowView = !loadedTabContent.IsEqual(_prevViewIntent);
                
                Debug.Log($"TAB STATUS: {GetType().Name} HomeScreenTab Visible = {IsVisibleOnScreen}, Need to reload view = {isNeedShowView}");
                
                if (isNeedShowView)
                {
                    if (IsVisibleOnScreen)
                    {
                        View.SetIntent(loadedTabContent);
                        View.ResetState();
                        View.Initialize();
                    }
                    else
                    {
                        ShowView(loadedTabContent);
                    }
                }
                else if(!IsVisibleOnScreen)
                {
                    // The view is kept as it is, so only visibility and the event subscriptions
                    // are restored.
                    IsVisibleOnScreen = true;
                    SubscribeToEvents();
                    View.SubscribeToUiEvents();
                }
                
                // Stored only on success, so after a failed load the next attempt is compared with
                // the last good content.
                _prevViewIntent = loadedTabContent;
                Intent.OnPostInitialize?.Invoke();
                
                return isNeedShowView;
            }
            catch (LoadTabException errInfo)
            {
                ErrorHandler.HandleError(errInfo.Error, () =>
                {
                    UpdateTabContent().FireAndForget();
                }, null, errInfo.SourceForEvents);

                return false;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                // Unexpected exceptions show a generic error built from code 0 with an empty event
                // source, and still offer a retry.
                ErrorHandler.HandleError(ErrorCodeHelper.GetHumanizedInternalError(0), () =>
                {
                    UpdateTabContent().FireAndForget();
                }, null, "");
                
                return false;
            }
        }
    }
}
