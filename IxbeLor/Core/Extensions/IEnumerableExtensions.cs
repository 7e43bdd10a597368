/*
 * Treats a null sequence and an empty one alike; Any reads at most the first element, which
 * consumes one-shot sequences.
 */
using System.Collections.Generic;
using System.Linq;

namespace IxbeLor.Core.Extensions
{
    public static class IEnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source is null || !source.Any();
        }
    }
}
