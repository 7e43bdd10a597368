using System.Collections.Generic;
using UnityEngine;

namespace PelsaVan.WarpGrid
{
    /// <summary>Geometry and component helpers used by the warp grid.</summary>
    public static class Tools
    {
        /// <summary>The largest rect of the given size's aspect ratio that fits centred inside the rect.</summary>
        public static Rect ScaleToFitRect(Rect rect, Vector2 size)
        {
            // Using the smaller ratio keeps the whole size inside. Example: a 2×2 rect and a
            // 200×100 size give scale 0.01, so the result is 2×1, shifted up 0.5 to centre it.
            var scale = Mathf.Min(rect.width / size.x, rect.height / size.y);
            var width = size.x * scale;
            var height = size.y * scale;
            return new Rect(rect.x + (rect.width - width) / 2, rect.y + (rect.height - height) / 2, width, height);
        }

        /// <summary>
        /// Returns the existing component when there is one, so repeated calls never add
        /// duplicates.
        /// </summary>
        public static T GetOrAddComponent<T>(GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }

            return component;
        }

        /// <summary>The point of the segment start-end closest to the given point.</summary>
        public static Vector2 ClosestPointOnLineSegmentToLine2D(Vector2 start, Vector2 end, Vector2 point)
        {
            return start + (end - start) * FractionAlongLineSegment2D(start, end, point);
        }

        /// <summary>Where the point projects onto the segment start-end, from 0 (start) to 1 (end).</summary>
        public static float FractionAlongLineSegment2D(Vector2 start, Vector2 end, Vector2 point)
        {
            var line = end - start;
            var lengthSquared = line.x * line.x + line.y * line.y;
            // A zero-length segment returns 0, so the closest point is start and nothing is
            // divided by zero.
            if (lengthSquared <= 0f)
            {
                return 0f;
            }

            var fraction = ((point.x - start.x) * line.x + (point.y - start.y) * line.y) / lengthSquared;
            // Clamping keeps the answer on the segment. A point past end gives 1, one before start
            // gives 0.
            return Mathf.Clamp01(fraction);
        }

        /// <summary>Signed area of a closed polygon (positive when its points run counter-clockwise).</summary>
        public static float PolygonArea(IEnumerable<Vector2> points)
        {
            var area = 0f;
            var first = true;
            Vector2 start = default;
            Vector2 prev = default;
            // Shoelace sum over consecutive pairs. The closing edge from last back to first is
            // added after the loop. No points, or a single point, give 0. The square
            // (0,0),(1,0),(1,1),(0,1) gives 1.
            foreach (var point in points)
            {
                if (first)
                {
                    start = point;
                    first = false;
                }
                else
                {
                    area += prev.x * point.y - point.x * prev.y;
                }

                prev = point;
            }

            if (!first)
            {
                area += prev.x * start.y - start.x * prev.y;
            }

            return area / 2f;
        }
    }
}
