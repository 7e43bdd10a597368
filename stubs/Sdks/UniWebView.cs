// Stand-in for the UniWebView plugin (UniWebView, UniWebViewSafeBrowsing): prints the page it would show.
// A web view is supported; Safe Browsing (the system browser sheet of phones) is not.
using Sdks;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
    public delegate bool ShouldCloseDelegate(UniWebView webView);

    public event ShouldCloseDelegate OnShouldClose;

    public static bool IsWebViewSupported => true;

    public Rect Frame { get; set; }

    public void Load(string url)
    {
        SdkConsole.Print("UniWebView", $"load {url}");
    }

    public bool Show()
    {
        SdkConsole.Print("UniWebView", "show");
        return true;
    }

    public void Stop()
    {
        SdkConsole.Print("UniWebView", "stop");
    }
}

public class UniWebViewSafeBrowsing
{
    public delegate void OnSafeBrowsingFinishedDelegate(UniWebViewSafeBrowsing browsing);

    public event OnSafeBrowsingFinishedDelegate OnSafeBrowsingFinished;

    private readonly string _url;

    private UniWebViewSafeBrowsing(string url)
    {
        _url = url;
    }

    public static bool IsSafeBrowsingSupported => false;

    public static UniWebViewSafeBrowsing Create(string urlString)
    {
        return new UniWebViewSafeBrowsing(urlString);
    }

    public void Show()
    {
        SdkConsole.Print("UniWebView", $"safe browsing shows {_url}");
    }

    public void Dismiss()
    {
        SdkConsole.Print("UniWebView", $"safe browsing dismissed {_url}");
    }
}
