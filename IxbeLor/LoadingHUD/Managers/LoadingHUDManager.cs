/*
 * Reference-counted loading overlay. Each Show raises a counter and asks popup navigation to show
 * a LoadingHUDController, and each Hide lowers it. The overlay is closed only when the counter
 * returns to zero and a controller has been tracked. The shown controller reports back through
 * OnShowLoadingHUDController, which keeps a single tracked controller and raises OnLoadingHUDShow
 * when the count is one.
 */
using System;
using IxbeLor.Core.Common;
using IxbeLor.Core.Navigation;
using IxbeLor.LoadingHUD.Controllers;

namespace IxbeLor.LoadingHUD.Managers
{
    public class LoadingHUDManager : LazySingleton<LoadingHUDManager>
    {
        public Action OnLoadingHUDShow = () => {};
        public Action OnLoadingHUDHide = () => {};
        
        private int _hudCounter = 0;
        private LoadingHUDController _loadingHUDController = null;

        public void Show()
        {
            _hudCounter++;
            UpdateLoadingHUDState();
        }

        public void Hide()
        {
            _hudCounter--;
            // An unmatched Hide is clamped back to zero and returns without changing anything.
            if (_hudCounter < 0)
            {
                _hudCounter = 0;
                return;
            }
            UpdateLoadingHUDState();
        }

        private void UpdateLoadingHUDState()
        {
            if (_hudCounter == 0)
            {
                if (_loadingHUDController != null)
                {
                    _loadingHUDController.Close();
                    _loadingHUDController = null;
                    OnLoadingHUDHide.Invoke();
                }
            }
            else
            {
                // Requested again on every Show, even when one is already tracked. Duplicates are
                // handled when OnShow arrives.
                PopupNavManager.Instance.ShowPopup<LoadingHUDController>(new LoadingHUDIntent
                {
                    OnShow = OnShowLoadingHUDController
                });
            }
        }

        private void OnShowLoadingHUDController(LoadingHUDController controller)
        {
            //There could be two frame delay between Show and OnShow due to async nav action
            //Lets prevent calling two OnLoadingHUDHide actions
            //Each OnLoadingHUDHide() means that HUD canvas would be active.And we do not expect having more than one per stack
            if (_loadingHUDController != null && _loadingHUDController.gameObject.GetInstanceID() != controller.gameObject.GetInstanceID())
            {
                _loadingHUDController.Close();
                OnLoadingHUDHide.Invoke();
                // Reset to one so the show event below fires for the controller that replaces the
                // old one.
                _hudCounter = 1;
            }
            
            _loadingHUDController = controller;
            
            // Fires only at a count of one, so a callback that arrives while several Show calls
            // are outstanding does not raise the event again.
            if (_hudCounter == 1)
            {
                OnLoadingHUDShow.Invoke();
            }
        }
    }
}
