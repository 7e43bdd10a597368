/*
 * Appends an English ordinal suffix chosen from the last digits of the number's decimal text.
 */
namespace IxbeLor.Core.Extensions
{
    public static class IntegerExtensions
    {
        public static string DisplayWithSuffix(this int num)
        {
            var numText = num.ToString();
            // Checked before the single-digit cases so 11, 112 and 213 get "th" rather than "st",
            // "nd" or "rd"; for example, 21 skips this and becomes "21st", and 0 falls through to
            // "0th".
            if (numText.EndsWith("11") || numText.EndsWith("12") || numText.EndsWith("13"))
            {
                return numText + "th";
            }
            if (numText.EndsWith("1"))
            {
                return numText + "st";
            }
            if (numText.EndsWith("2"))
            {
                return numText + "nd";
            }
            if (numText.EndsWith("3"))
            {
                return numText + "rd";
            }
            
            return numText + "th";
        }
    }
}
