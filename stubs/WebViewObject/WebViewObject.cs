// Stand-in for gree unity-webview's WebViewObject: records the URL, the settings and the last script; there is no browser, so a loaded URL is reported to the load callback at once. See README.md.
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public delegate void Callback(string message);

    Callback callback;
    Callback onError;
    Callback onLoaded;

    public string Url { get; private set; }
    public bool Visibility { get; private set; }
    public string Script { get; private set; }

    public void Init(Callback cb, bool transparent, string ua, Callback err, Callback ld, bool enableWKWebView)
    {
        callback = cb;
        onError = err;
        onLoaded = ld;
    }

    public void LoadURL(string url)
    {
        Url = url;
        if (onLoaded != null) onLoaded(url);
    }

    public void EvaluateJS(string js)
    {
        Script = js;
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
    }

    public void SetVisibility(bool v)
    {
        Visibility = v;
    }
}
