
/*
 * Lets an implementer name its launch popup type and report status changes by string id.
 */
namespace IxbeLor.RemoteSettings.AppLaunchPopupOrdering
{
    public interface IAppLaunchFloatingStatusUpdateTrigger
    {
        AppLaunchPopupType TypeToNotify { get; }

        void NotifyAppLaunchFloatingStatusChanged(string id);
    }
}
