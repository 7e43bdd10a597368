/*
 * Receives AppsFlyer attribution payloads as string-keyed dictionaries; TryToHandleData returns a
 * bool saying whether it handled one.
 */
using System.Collections.Generic;

namespace IxbeLor.Core.AppsFlyer
{
    public interface IAppsFlyerConversionDataHandler
    {
        public void OnConversionDataReceived(Dictionary<string, object> data);
        
        public void OnAppOpenAttribution(Dictionary<string, object> data);

        public bool TryToHandleData(Dictionary<string, object> data);
    }
}
