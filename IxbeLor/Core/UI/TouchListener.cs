/*
 * Calls a virtual hook whenever the first touch on screen begins, and offers a test for whether a
 * screen point lies inside a RectTransform.
 */
using System;
using UnityEngine;

namespace IxbeLor.Core.UI
{
    /// <summary>
    /// Any Touch Listener
    /// </summary>
    public class TouchListener : MonoBehaviour
    {
        protected virtual void OnAnyTouchBegan(Vector2 screenPoint)
        {
            
        }

        private void Update()
        {
            if (Input.touchCount > 0)
            {
                // Only touch index 0 is checked, so additional fingers do not trigger the hook.
                var touch = Input.GetTouch(0);

                switch (touch.phase)
                {
                    case TouchPhase.Began:
                        OnAnyTouchBegan(touch.position);
                        break;
                }
            }
        }

        public bool TouchOntInRectangle(RectTransform rect, Vector2 screenPoint)
        {
            Vector2 localPoint;
            // Maps the point through the main camera into the rect's local space, then compares it
            // with the rect's bounds.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, screenPoint, Camera.main, out localPoint);
            return rect.rect.Contains(localPoint);
        }
    }
}
