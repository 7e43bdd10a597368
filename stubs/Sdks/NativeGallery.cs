// Stand-in for the Native Gallery plugin (yasirkula): reading the gallery is allowed, and the user
// cancels the picker, so no picture is returned.
using Sdks;
using UnityEngine;

public static class NativeGallery
{
    public enum PermissionType
    {
        Read,
        Write
    }

    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2
    }

    public delegate void MediaPickCallback(string path);

    public static Permission CheckPermission(PermissionType permissionType)
    {
        return Permission.Granted;
    }

    public static Permission RequestPermission(PermissionType permissionType)
    {
        return Permission.Granted;
    }

    public static void OpenSettings()
    {
        SdkConsole.Print("NativeGallery", "open settings");
    }

    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*")
    {
        SdkConsole.Print("NativeGallery", $"pick {mime}: cancelled");
        SdkConsole.Later(() => callback?.Invoke(null));
        return Permission.Granted;
    }

    /// <summary>
    /// This stub always gives null, whereas the plugin loads the image file at the path into a
    /// Texture2D.
    /// </summary>
    public static Texture2D LoadImageAtPath(string imagePath, int maxSize = -1, bool markTextureNonReadable = true, bool generateMipmaps = true, bool linearColorSpace = false)
    {
        return null;
    }
}
