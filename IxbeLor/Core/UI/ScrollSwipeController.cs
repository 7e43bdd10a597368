/*
 * Snaps a horizontal scroll view to evenly spaced tab pages and switches tabs with quick swipes.
 * Drag callbacks record where and when a drag starts. On release, either a fast, long enough swipe
 * moves one tab or the nearest page is chosen, and Update then eases the normalized position
 * toward that target each frame. On arrival only the current tab's canvas stays enabled, and
 * listeners are told when a move starts and ends. InitSwipePositions must run before SetPosition
 * or any drag so that the page positions exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace IxbeLor.Core.UI
{
    public class ScrollSwipeController : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IInitializePotentialDragHandler
    {
        /// <summary>
        /// Raised with the target tab index when a move to a new target starts. The finish event
        /// fires once the move settles.
        /// </summary>
        public event Action<int> MoveToTabStarted = _ => { };
        public event Action<int> MoveToTabFinished = _ => { };

        [SerializeField] private ScrollRect scrollRect = default;
        public ScrollRect ScrollRect => scrollRect;
        [SerializeField] private GameObject scrollClickBlocker = default;
        [SerializeField] private int swipeThresholdTime = 250; // milliseconds
        [SerializeField] private int swipeThresholdPixels = 100; // pixels
        [SerializeField] private List<Canvas> tabCanvases = new();

        /// <summary>
        /// Normalized x of the last settled or released position, used to pick the nearest page.
        /// </summary>
        [SerializeField] private float scrollPosition = 0;
        [SerializeField] private float[] positions = default;

        [SerializeField] private bool isNeedToSmoothScroll;
        /// <summary>
        /// The current snap target. It starts at float.MinValue so that the first page chosen
        /// always differs from it and raises the start event.
        /// </summary>
        private float _smoothScrollTo = Single.MinValue;
        private float _distance = 0;
        private int _tabId = 0;
        private bool _firstSetPositionDone = false;

        private bool _moveToTab;
        /// <summary>
        /// Set when a press may become a drag. Update then pauses snapping until no touches remain,
        /// which restarts easing if the press ended without a drag.
        /// </summary>
        private bool _checkIncorrectPositionState;

        private DateTime _startDragTime = default;
        private float _startDragPositionX = default;

        private void Update()
        {
            if (_checkIncorrectPositionState)
            {
                if (Input.touchCount == 0)
                {
                    _checkIncorrectPositionState = false;
                    isNeedToSmoothScroll = true;
                }
                else
                    return;
            }

            if (isNeedToSmoothScroll)
            {
                scrollRect.normalizedPosition =
                    new Vector2(Mathf.Lerp(scrollRect.normalizedPosition.x, _smoothScrollTo, 0.5f), 0);
                
                if (Math.Abs(Math.Abs(scrollRect.normalizedPosition.x) - _smoothScrollTo) < 0.002f)
                {
                    isNeedToSmoothScroll = false;
                    scrollPosition = _smoothScrollTo;
                    scrollRect.normalizedPosition = new Vector2(_smoothScrollTo, 0);
                    EnableScrollClickBlocker(false);
                    // Once settled, every tab canvas except the current one is disabled. They are
                    // enabled again when a drag or SetPosition begins.
                    SetTabsCanvasesState( false);
                    tabCanvases[_tabId].enabled = true;
                    
                    if (_moveToTab)
                    {
                        MoveToTabFinished.Invoke(_tabId);
                        _moveToTab = false;
                    }
                }
            }
        }

        public void InitSwipePositions()
        {
            _smoothScrollTo = Single.MinValue;
            var childCount = scrollRect.content.transform.childCount;
            positions = new float[childCount];

            // With three children the spacing is 0.5, which gives positions 0, 0.5 and 1.
            _distance = 1f / (positions.Length - 1);

            for (var i = 0; i < positions.Length; i++)
            {
                positions[i] = _distance * i;
            }
        }

        public void SetPosition(int position)
        {
            scrollPosition = positions[position];
            
            // Should make next one applied after scroll rect will be ready
            if (_firstSetPositionDone == false)
            {
                _firstSetPositionDone = true;
                Canvas.ForceUpdateCanvases();
            }

            // All tab canvases are enabled so that neighbouring pages stay visible while the view
            // eases.
            SetTabsCanvasesState(true);
            StartMoveToPosition();
        }

        private void SetTabsCanvasesState(bool setEnabled)
        {
            foreach (var canvas in tabCanvases)
                canvas.enabled = setEnabled;
        }

        private void StartMoveToPosition()
        {
            for (int i = 0; i < positions.Length; i++)
            {
                // Picks the page whose half-spacing window holds the position. With spacing 0.5, a
                // position of 0.6 falls in (0.25, 0.75) and selects tab 1. If the target is
                // unchanged, easing still resumes but no start event is raised.
                if (scrollPosition < (positions[i] + _distance / 2) && scrollPosition > (positions[i] - _distance / 2))
                {
                    isNeedToSmoothScroll = true;
                    _tabId = i;
                    if (!Mathf.Approximately(_smoothScrollTo, positions[i]))
                    {
                        _smoothScrollTo = positions[i];
                        MoveToTabStarted.Invoke(_tabId);
                        _moveToTab = true;
                        return;
                    }
                }
            }
        }

        public void OnInitializePotentialDrag(PointerEventData eventData)
        {
            // Stops easing so that the snap animation does not fight a new press.
            isNeedToSmoothScroll = false;
            _checkIncorrectPositionState = true;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!ScrollRect.enabled)
                return;
            
            _checkIncorrectPositionState = false;
            _startDragTime = DateTime.UtcNow;
            _startDragPositionX = eventData.position.x;

            SetTabsCanvasesState(true);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!ScrollRect.enabled)
                return;
            
            scrollPosition = scrollRect.normalizedPosition.x;
            // The click blocker stays on until the snap finishes, so a release does not also click
            // through to tab content.
            EnableScrollClickBlocker(true);

            if (ValidSwipeDetected(eventData))
                return;

            StartMoveToPosition();
        }

        private bool ValidSwipeDetected(PointerEventData eventData)
        {
            if ((DateTime.UtcNow - _startDragTime).TotalMilliseconds < swipeThresholdTime)
            {
                // Positive when the finger moved left, which advances to the next tab. A start of
                // 500 and an end of 350 within 250 ms gives 150, past the 100-pixel threshold, so
                // the view moves from tab 1 to tab 2 when that tab exists.
                var deltaX = _startDragPositionX - eventData.position.x;
                if (Math.Abs(deltaX) > swipeThresholdPixels)
                {
                    var swipeDirection = Math.Sign(deltaX);
                    
                    isNeedToSmoothScroll = true;

                    var nextTabId = _tabId + swipeDirection;
                    // At the first or last tab the clamp leaves the index unchanged. The method
                    // then returns false, and the drag snaps to the nearest page instead.
                    nextTabId = Mathf.Clamp(nextTabId, 0, positions.Length - 1);

                    if (nextTabId != _tabId)
                    {
                        _tabId = nextTabId;
                        if (!Mathf.Approximately(_smoothScrollTo, positions[_tabId]))
                        {
                            _smoothScrollTo = positions[_tabId];
                            MoveToTabStarted.Invoke(_tabId);
                            _moveToTab = true;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        public void EnableScrollClickBlocker(bool enableBlocker)
        {
            if (scrollClickBlocker != null)
                scrollClickBlocker.SetActive(enableBlocker);
        }

        public void EnableScrollSwipe(bool value)
        {
            ScrollRect.enabled = value;
        }
    }
}
