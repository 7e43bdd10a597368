// Stand-in for the Android Runtime Permissions plugin (yasirkula): every permission is granted (the user allows).
using Sdks;

public static class AndroidRuntimePermissions
{
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2
    }

    public static Permission CheckPermission(string permission)
    {
        return Permission.Granted;
    }

    public static Permission RequestPermission(string permission)
    {
        return Permission.Granted;
    }

    public static void OpenSettings()
    {
        SdkConsole.Print("AndroidRuntimePermissions", "open settings");
    }
}
