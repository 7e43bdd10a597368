/*
 * Starts the game services when the loading screen is shown. It forwards percent progress to the
 * view and invokes the intent's OnLoadingFinished once loading completes.
 */
using System;
using IxbeLor.Core.Navigation;
using IxbeLor.Managers;
using UnityEngine;

namespace Features.Loading
{
    
    public class SolitaireLoadingScreenControllerIntent
    {
        public Action OnLoadingFinished = () => { };
    }
    
    public class SolitaireLoadingScreenController : NavViewController<SolitaireLoadingScreenView, SolitaireLoadingScreenControllerIntent, EmptyIntent>
    {
        public override void Show(object intent)
        {
            base.Show(intent);

            GameServiceManager.Instance.Init(progress =>
            {
                View.UpdateProgress(progress);
                
            }, FinishLoadData);
        }

        private void FinishLoadData()
        {
            // An exception from the finish callback is logged by its message only and not
            // rethrown, so it does not propagate into the service initializer's completion call.
            try
            {
                Intent.OnLoadingFinished.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogError("Exception on finish load data : " + e.Message);
            }
        }
    }
}
