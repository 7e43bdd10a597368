/*
 * Base for the navigation managers: it holds a serialized list of controllers, finds one by type,
 * shows it with an intent, and can await the result a result-producing controller returns. Init
 * ties the manager's lifetime to a cancellation token so that cancelling it disposes every
 * controller in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace IxbeLor.Core.Navigation
{
    public class NavManager : MonoBehaviour, IDisposable
    {
        // Right now, we create cancellation on each Monomanager instances, 
        // because we have resign flows on navmanagers, but this will be not good way for future, 
        // When we create new Navmanagers, we will then create new cancellationTokenSource every time.
        public void Init(CancellationToken token)
        {
            // Passing true runs the callback on the captured synchronization context, so Dispose
            // executes on the context that called Init; if the token is already cancelled, Dispose
            // runs at once.
            token.Register(Dispose, true);
        }
        
        [SerializeField] 
        protected List<BaseViewController> viewControllers = new List<BaseViewController>();

        protected void ShowViewForController<T>(object intent) where T : BaseViewController
        {
            GetViewController<T>().Show(intent);
        }

        protected void ShowViewForController<T>() where T : BaseViewController
        {
            ShowViewForController<T>(new EmptyIntent());
        }

        protected async Task<TResult> ShowAndWaitResult<T, TResult>(object intent, CancellationToken cancellationToken)
            where T : ViewControllerWithResult<TResult>
        {
            var viewController = GetViewController<T>();

            viewController.Show(intent);

            return await viewController.GetResult(cancellationToken);
        }

        protected Task<TResult> ShowAndWaitResult<T, TResult>(CancellationToken cancellationToken)
            where T : ViewControllerWithResult<TResult>
        {
            return ShowAndWaitResult<T, TResult>(new EmptyIntent(), cancellationToken);
        }

        protected TViewController GetViewController<TViewController>() where TViewController : BaseViewController
        {
            // Matches by type including subclasses and takes the first in list order; First throws
            // InvalidOperationException if the list holds no controller of that type.
            return viewControllers.OfType<TViewController>().First();
        }

        public virtual void Dispose()
        {
            foreach (var viewController in viewControllers)
            {
                viewController.Dispose();
            }
        }
    }
}
