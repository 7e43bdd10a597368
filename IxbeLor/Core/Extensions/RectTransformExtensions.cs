/*
 * Counts how many of a RectTransform's four world corners, projected through the main camera, fall
 * inside the screen or inside another RectTransform. "Visible" means at least one corner is
 * inside, and "fully visible" means all four are. Without a main camera every count is zero, so
 * every check returns false. Only corners are tested, so a rect that covers its parent with no
 * corner inside counts as not visible.
 */
using System.Linq;
using UnityEngine;

namespace IxbeLor.Core.Extensions
{
    public static class RectTransformExtensions
    {
        private static int CountCornersVisibleFrom(this RectTransform rectTransform, Rect parentRect)
        {
            var objectCorners = new Vector3[4];
            rectTransform.GetWorldCorners(objectCorners);

            // Rect.Contains on a Vector3 uses only x and y, so the projected depth is ignored.
            return Camera.main != null ? objectCorners.Select(Camera.main.WorldToScreenPoint).Count(parentRect.Contains) : 0;
        }
        
        private static int CountCornersVisibleFrom(this RectTransform rectTransform, RectTransform parentRect)
        {
            var objectCorners = new Vector3[4];
            rectTransform.GetWorldCorners(objectCorners);

            // Corners are first turned into screen points, then tested against the parent's
            // rectangle as seen by the same camera.
            return Camera.main != null
                ? objectCorners.Select(Camera.main.WorldToScreenPoint)
                    .Count(c => RectTransformUtility.RectangleContainsScreenPoint(parentRect, c, Camera.main))
                : 0;
        }
        
        public static bool IsVisibleInsideParent(this RectTransform rectTransform, RectTransform parentRect)
        {
            return rectTransform.CountCornersVisibleFrom(parentRect) > 0;
        }

        public static bool IsFullyVisibleInsideParent(this RectTransform rectTransform, RectTransform parentRect)
        {
            return rectTransform.CountCornersVisibleFrom(parentRect) == 4;
        }
        
        public static bool IsFullyVisibleOnScreen(this RectTransform rectTransform)
        {
            // The origin is bottom-left, and Rect.Contains excludes the max edge, so a corner at
            // exactly x = Screen.width counts as outside.
            var screenRect = new Rect(0, 0, Screen.width, Screen.height);

            return rectTransform.CountCornersVisibleFrom(screenRect) == 4;
        }
        
        public static bool IsVisibleOnScreen(this RectTransform rectTransform)
        {
            var screenRect = new Rect(0, 0, Screen.width, Screen.height);

            return rectTransform.CountCornersVisibleFrom(screenRect) > 0;
        }
    }
}
