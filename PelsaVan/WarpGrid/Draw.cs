using UnityEngine;

namespace PelsaVan.WarpGrid
{
    /// <summary>Draws the grid's lines (the editor gives the backend: gizmos or handles).</summary>
    public abstract class Draw
    {
        public abstract void Line(Vector2 start, Vector2 end, Color color);

        /// <summary>
        /// Draws n−1 segments between consecutive points and drops z. Fewer than two points draws
        /// nothing.
        /// </summary>
        public virtual void Polyline(Vector3[] points, Color color)
        {
            for (var i = 1; i < points.Length; ++i)
            {
                Line(points[i - 1], points[i], color);
            }
        }
    }
}
