/*
 * Replaces each listed character in turn. For example, "a-b_c" with '-' and '_' mapped to ' '
 * gives "a b c", and an empty array returns seed unchanged.
 */
using System.Linq;

namespace IxbeLor.Core.Extensions
{
    public static class StringExtensions
    {
        public static string ReplaceAll(this string seed, char[] chars, char replacementCharacter)
        {
            return chars.Aggregate(seed, (str, cItem) => str.Replace(cItem, replacementCharacter));
        }
    }
}
