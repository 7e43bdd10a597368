/*
 * Opens a social media app through its deep link, or falls back to the web address.
 */
using IxbeLor.Configuration;
using UnityEngine;

namespace IxbeLor.Core.Extensions
{
    public static class SocialMediaExtensions
    {
        public static void OpenAppOrURL(this ExternalConfiguration.SocialMediaData socialMediaData)
        {
            var startTimeStamp = Time.realtimeSinceStartup;
            
            Application.OpenURL(socialMediaData.GetAppDeeplink());

            // Measures unscaled real time across OpenURL and opens the web address as well when
            // one second or less has passed.
            if (Time.realtimeSinceStartup - startTimeStamp <= 1) //if we weren't redirected to the other app
            {
                Application.OpenURL(socialMediaData.WebURL);
            }
        }
    }
}
