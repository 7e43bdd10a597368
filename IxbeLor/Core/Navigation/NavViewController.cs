/*
 * Provides the standard controller that drives a NavView: it stores the caller's intent, hands a
 * view intent to the view, subscribes to the view's lifecycle events just before showing it and
 * uses them to reset, initialize and wire up UI input. A two-parameter variant uses the controller
 * intent itself as the view intent.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace IxbeLor.Core.Navigation
{
    /// <summary>
    /// Placeholder intent sent when a caller shows a controller without one.
    /// </summary>
    public class EmptyIntent
    {
    }

    public class NavViewController<TView, TControllerIntent, TViewIntent> : BaseViewController
        where TView : NavView<TViewIntent>
        where TControllerIntent : class, new()
        where TViewIntent : class, new()
    {
        [SerializeField] private TView view;

        protected TView View => view;

        protected TControllerIntent Intent { get; private set; }

        protected override void SubscribeToEvents()
        {
            View.ViewLoadStarted += OnViewLoadStarted;
            View.ViewLoadFinished += OnViewLoadFinished;
            View.ViewUnloadStarted += OnViewUnloadStarted;
            View.ViewUnloadFinished += OnViewUnloadFinished;
        }

        protected override void UnsubscribeFromEvents()
        {
            View.ViewLoadStarted -= OnViewLoadStarted;
            View.ViewLoadFinished -= OnViewLoadFinished;
            View.ViewUnloadStarted -= OnViewUnloadStarted;
            View.ViewUnloadFinished -= OnViewUnloadFinished;
        }

        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            // This form gives the view a new default TViewIntent rather than anything taken from
            // the controller intent.
            ShowView(new TViewIntent());
        }

        public override void Close()
        {
            View.Close();
        }
        
        public override async Task CloseAsync()
        {
            await View.CloseAsync();
        }

        protected sealed override void SetControllerIntent(object intent)
        {
            // An intent of another type throws InvalidCastException, including the EmptyIntent
            // that parameterless show calls send; null is accepted.
            Intent = (TControllerIntent)intent;
        }

        protected void ShowView(TViewIntent intent)
        {
            View.SetIntent(intent);
            // Subscribing has to come before View.Show because the view raises load-started
            // synchronously at the start of showing; subscribing later would miss it and skip
            // ResetState and Initialize.
            SubscribeToEvents();
            View.Show();
        }
        
        protected async Task ShowViewAsync(TViewIntent intent)
        {
            View.SetIntent(intent);
            SubscribeToEvents();
            await View.ShowAsync();
        }
        
        protected override void OnViewLoadStarted()
        {
            base.OnViewLoadStarted();

            View.ResetState();
            View.Initialize();
        }

        protected override void OnViewLoadFinished()
        {
            base.OnViewLoadFinished();

            view.SubscribeToUiEvents();
        }

        protected override void OnViewUnloadStarted()
        {
            base.OnViewUnloadStarted();

            view.UnsubscribeFromUiEvents();
        }

        protected override void OnViewUnloadFinished()
        {
            base.OnViewUnloadFinished();

            // Dropping the lifecycle handlers here lets the next Show subscribe afresh.
            UnsubscribeFromEvents();
        }
    }
    
    public class NavViewController<TView, TControllerIntent> : NavViewController<TView, TControllerIntent, TControllerIntent>
        where TView : NavView<TControllerIntent>
        where TControllerIntent : class, new()
    {
        public override void Show(object intent)
        {
            SetControllerIntent(intent);
            ShowView(Intent);
        }
    }
}
