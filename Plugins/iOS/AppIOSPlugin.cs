#if UNITY_IOS
using System.Runtime.InteropServices;
#endif

namespace Plugins.iOS
{
    public class AppIOSPlugin
    {
#if UNITY_IOS && !UNITY_EDITOR
        [DllImport("__Internal")]
        private static extern bool _CanOpenURL(string url);
#endif

        public static bool CanOpenURL(string url)
        {
            return true;
        }
    }
}
