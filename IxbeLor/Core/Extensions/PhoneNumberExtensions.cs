/*
 * Builds a dash-separated sample phone number for a region from the phone-number library's example
 * number, with the calling code removed.
 */
namespace IxbeLor.Core.Extensions
{
    public static class PhoneNumberExtensions
    {
        public static string GetPhoneNumberReference(this PhoneNumbers.PhoneNumberUtil phoneNumberUtil, string regionCode, string regionPhoneCode)
        {
            // For example, formatted text "+44 7400 123456" with "+44" gives "7400 123456" after
            // trimming, then "7400-123456"; every occurrence of regionPhoneCode is removed, not
            // only the prefix.
            return phoneNumberUtil.Format(phoneNumberUtil.GetExampleNumber(regionCode),PhoneNumbers.PhoneNumberFormat.INTERNATIONAL)
                    .Replace(regionPhoneCode, "")
                    .Trim()
                    .Replace("(", "-")
                    .Replace(")", "-")
                    .Replace(" ", "-");
        }
    }
}
