/*
 * Generic base for floating home-screen icons bound to a DynamicFloatingData subtype. Subclasses
 * supply Show and the click task, event subscriptions follow enable and disable, and ResetState
 * also deactivates the object.
 */
using System.Threading.Tasks;
using IxbeLor.HomeScreen.Home.Data;
using UnityEngine;

namespace IxbeLor.HomeScreen.Home.UI
{
    public abstract class BaseDynamicFloatingView<T> : BaseFloatingView where T : DynamicFloatingData
    {
        public abstract void Show(T dynamicFloatingData, bool isNeedToUpdateFloatingUi);

        protected abstract Task OnRootClickTask();
        
        protected virtual void OnEnable() =>
                SubscribeToEvents();
        

        protected override void OnDisable()
        {
            base.OnDisable();
            
            UnsubscribeFromEvents();
        }

        public override void ResetState()
        {
            base.ResetState();
            gameObject.SetActive(false);
        }
    }
}
