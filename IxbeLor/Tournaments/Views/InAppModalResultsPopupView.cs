/*
 * Results popup whose intent carries no data. The collect button raises OnCollectClicked, and an
 * upward swipe closes the view. OnBeginDrag stores the starting pointer position, each OnDrag
 * stores the offset from that start, and OnEndDrag closes the view when the offset points upward.
 */
using System;
using IxbeLor.Core.Navigation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxbeLor.Tournaments.Views
{
    public class InAppModalResultsPopupView : NavView<EmptyIntent>, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public event Action OnCollectClicked = delegate { };
        
        [SerializeField] private Button collectButton;

        private Vector2 _swipeStartPosition;
        /// <summary>
        /// Overwritten on every OnDrag and read by OnEndDrag; it is not cleared when a new drag
        /// begins.
        /// </summary>
        private Vector2 _swipeDelta;
        
        public override void SubscribeToUiEvents()
        {
            base.SubscribeToUiEvents();
            collectButton.onClick.AddListener(OnCollectButtonClicked);
        }

        public override void UnsubscribeFromUiEvents()
        {
            base.UnsubscribeFromUiEvents();
            collectButton.onClick.RemoveListener(OnCollectButtonClicked);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            _swipeStartPosition = eventData.position;
        }

        public void OnDrag(PointerEventData eventData)
        {
            _swipeDelta = eventData.position - _swipeStartPosition;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Screen y grows upward. A start at (100,200) and an end at (110,260) gives y 60,
            // which closes the view; a downward or level swipe leaves it open.
            if(_swipeDelta.y > 0) Close();
        }
        
        private void OnCollectButtonClicked()
        {
            OnCollectClicked();
        }
    }
}
