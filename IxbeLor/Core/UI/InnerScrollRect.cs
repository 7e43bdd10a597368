/*
 * Lets a scroll view sit inside another draggable view by deciding at the start of each drag which
 * of the two should follow it. Event handlers on a chosen parent object are collected once in
 * Awake. When a drag runs mostly across this view's scroll axis, begin, drag and end events go to
 * those handlers instead of this view. The choice made at begin-drag is reused until end-drag
 * clears it.
 */
#nullable enable
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

namespace IxbeLor.Core.UI
{
    public class InnerScrollRect : ScrollRect
    {
        /// <summary>
        /// Holds the parent's components that implement any event-system interface, gathered in
        /// Awake. A component that implements several interfaces is stored once.
        /// </summary>
        private readonly List<IEventSystemHandler> _eventSystemHandlers = new();
        [SerializeField] private Transform parentComponentsContainer;

        private bool _routeToParent;

        protected override void Awake()
        {
            base.Awake();

            if (parentComponentsContainer != null)
            {
                // Only components on this exact object are taken, not its children, and components
                // added after Awake are not seen.
                var components = parentComponentsContainer.GetComponents<Component>();
                foreach (var component in components)
                {
                    if (component is IEventSystemHandler handler)
                    {
                        _eventSystemHandlers.Add(handler);
                    }
                }
            }
        }

        private void DoForParentEventHandlers<T>(System.Action<T> action) where T : IEventSystemHandler
        {
            foreach (var parent in _eventSystemHandlers)
            {
                if (parent is T parentT)
                    action(parentT);
            }
        }

        public override void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // Both the parents and this view get the potential-drag call, because the drag
            // direction is not known until begin-drag.
            DoForParentEventHandlers<IInitializePotentialDragHandler>(parent => parent.OnInitializePotentialDrag(eventData));
            base.OnInitializePotentialDrag(eventData);
        }

        public override void OnBeginDrag(PointerEventData eventData) 
        {
            // Example: a horizontal view with delta (2, 10) routes the drag to the parent. Equal
            // magnitudes keep the drag in this view.
            if (horizontal && System.Math.Abs(eventData.delta.x) < System.Math.Abs(eventData.delta.y))
                _routeToParent = true;
            else if (vertical && System.Math.Abs(eventData.delta.x) > System.Math.Abs(eventData.delta.y))
                _routeToParent = true;
            else
                _routeToParent = false;

            if (_routeToParent)
                DoForParentEventHandlers<IBeginDragHandler>(parent => parent.OnBeginDrag(eventData));
            else
                base.OnBeginDrag(eventData);
        }

        public override void OnDrag(PointerEventData eventData) 
        {
            if (_routeToParent)
                DoForParentEventHandlers<IDragHandler>(parent => parent.OnDrag(eventData));
            else
                base.OnDrag(eventData);
        }

        public override void OnEndDrag(PointerEventData eventData) 
        {
            if (_routeToParent)
                DoForParentEventHandlers<IEndDragHandler>(parent => parent.OnEndDrag(eventData));
            else
                base.OnEndDrag(eventData);
            _routeToParent = false;
        }
    }
}
