// Stand-in for the Native Share plugin (yasirkula): prints what the share sheet would show.
using Sdks;

public class NativeShare
{
    private string _text;

    public NativeShare SetText(string text)
    {
        _text = text;
        return this;
    }

    public void Share()
    {
        SdkConsole.Print("NativeShare", $"share: {_text}");
    }
}
