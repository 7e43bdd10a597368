/*
 * Defines the intents that tab views compare to decide whether content changed, the preload flags
 * a tab is shown with, and a tab view whose show and close complete at once.
 */
using System.Threading.Tasks;
using IxbeLor.Core.Navigation;

namespace IxbeLor.HomeScreen.Naviagtion
{
    public class PreloadTabStatus
    {
        public readonly bool IsActiveTab;
        public readonly bool IsPreload;

        public PreloadTabStatus(bool isActiveTab, bool isPreload)
        {
            IsActiveTab = isActiveTab;
            IsPreload = isPreload;
        }
    }

    public abstract class BaseTabViewIntent
    {
        public abstract bool IsEqual(BaseTabViewIntent viewIntent);
    }
    
    public class EmptyTabIntent : BaseTabViewIntent
    {
        /// <summary>
        /// Always false, so a tab using this intent is always treated as having new content.
        /// </summary>
        public override bool IsEqual(BaseTabViewIntent viewIntent)
        {
            return false;
        }
    }
    
    public class HomeScreenTabNavView<T> : NavView<T> where T : BaseTabViewIntent, new()
    {
        /// <summary>
        /// Load start and load finish are raised back to back, and the returned task is already
        /// complete.
        /// </summary>
        public override Task ShowAsync()
        {
            TriggerViewLoadStarted();
            TriggerViewLoadFinished();
            return Task.CompletedTask;
        }
        
        public override Task CloseAsync()
        {
            TriggerViewUnloadStarted();
            TriggerViewUnloadFinished();
            return Task.CompletedTask;
        }
    }
}
