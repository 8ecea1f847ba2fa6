/*
 * Shows a web page under a header bar and closes it from a button. Open instantiates a prefab and
 * runs Setup at once, while a window placed directly in a scene sets itself up in Start using URL.
 * Setup raises the target frame rate to 60. Close restores the earlier rate, runs the optional
 * callback and destroys both the web view and this window.
 */
using System;

using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(CanvasScaler))]
public class WebViewWindow : MonoBehaviour
{
	public string     URL = "http://www.game-site.example";
	public RectTransform HeaderImage = null;
	public RectTransform BgImage = null;
	public Button CloseButton;

	WebViewObject webview = null;
	System.Action call_ = null;
	/// <summary>
	/// Set by Setup, so Start does not create a second web view for a window built through Open.
	/// </summary>
	bool initialized_ = false;
	int fps_ = 30;

	public static WebViewWindow Open(WebViewWindow prefab, string url, System.Action call = null)
	{
		if (prefab == null)
		{
			Debug.LogError("WebViewWindow::Open ERROR => prefab is null ");
			return null;
		}
		var window = Instantiate<WebViewWindow>(prefab);

		return window.Setup(url, call);
	}

	void Start()
	{
		Fit(GetComponent<CanvasScaler>());
		CloseButton.onClick.AddListener(Close);
		if (!initialized_)
			Setup(URL, null);
	}

	void Fit(CanvasScaler scaler)
	{
		float width = (float)Screen.width;
		float height = (float)Screen.height;
		float ratio = width / height;
		const float aspect = 1920.0f / 1080;
		// Example: a 1440×1080 screen gives ratio 1.333 and ratio2 0.75, so the scaler matches
		// height and the header is sized to 1440 wide.
		float ratio2 = ratio / aspect;
		if (aspect <= ratio)
		{
			scaler.matchWidthOrHeight = 0.0f;
		}
		else
		{
			scaler.matchWidthOrHeight = 1.0f;
			HeaderImage.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1920.0f * ratio2);
		}
	}

	WebViewWindow Setup(string url, System.Action call)
	{
		fps_ = Application.targetFrameRate;
		call_ = call;
		Application.targetFrameRate = 60;
		var webViewObject = new GameObject("WebView");
		webview = webViewObject.AddComponent<WebViewObject>();
		webview.Init(OnWebViewCallback, false, "UnityWebView", OnWebviewError, OnWebviewLoad, true);
		webview.SetMargins(0, 135, 0, 0);
		webview.SetVisibility(true);
		// Spaces are percent-encoded before loading.
		webview.LoadURL(url.Replace(" ", "%20"));
		initialized_ = true;

		return this;
	}

	void OnWebViewCallback(string message)
	{
		Debug.Log(message);

	}
	void OnWebviewError(string message)
	{
		Debug.LogError(message);
	}
	void OnWebviewLoad(string message)
	{
		Debug.Log("Load:" + message);
		// After each page load, writes the player's guid into a cookie for the loaded page.
		webview.EvaluateJS("document.cookie='guid=" + dmPlayer.Instance.guid + "; expires=Fri, 31 Dec 9999 23:59:59 GMT';");
	}

	public void Close()
	{
		if (webview != null)
		{
			webview.SetVisibility(false);
			GameObject.Destroy(webview.gameObject);
			webview = null;
		}
		if (call_ != null)
			call_();
		Application.targetFrameRate = fps_;
		GameObject.Destroy(gameObject);
	}
}
