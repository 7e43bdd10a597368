using System;

namespace IxbeLor.Framework
{
    public static class ObjectExtensions
    {
        /// <summary>Runs the action on the object and returns the object (for building objects inline).</summary>
        public static T With<T>(this T obj, Action<T> action)
        {
            // A null action is skipped and the object is returned unchanged.
            action?.Invoke(obj);
            return obj;
        }
    }
}
