/*
 * Returns the final N elements of a sequence, or the whole sequence when it is shorter.
 */
namespace Core.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class IEnumerableExtension
    {
        public static IEnumerable<T> Last<T>(this IEnumerable<T> source, int N)
        {
            // With 5 items and N = 2 it skips 3. A negative N skips every item.
            return source.Skip(Math.Max(0, source.Count() - N));
        }
    }
}
