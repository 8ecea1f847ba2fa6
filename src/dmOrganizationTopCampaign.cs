/*
 * Shows a campaign banner. Create spawns it under the Canvas and attaches its data. Start waits
 * for that data, places the banner, loads its image, and makes it clickable only when a URL is
 * set. A click opens the URL in a web view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.IO;
using Api.Training;

[RequireComponent(typeof(Image))]
[RequireComponent(typeof(Button))]
public class dmOrganizationTopCampaign : MonoBehaviour
{
	public WebViewWindow webviewPrefab;
	private Image image;
	private Button button;
	private dmCampaignData data;

	public static dmOrganizationTopCampaign Create(
		dmOrganizationTopCampaign prefab,
		dmCampaignData data)
	{
		var canvas = GameObject.Find("Canvas");
		var obj = Instantiate<dmOrganizationTopCampaign>(prefab, canvas.GetComponent<RectTransform>());
		obj.data = data;
		return obj;
	}

	IEnumerator Start()
	{
		this.image = this.GetComponent<Image>();
		this.button = this.GetComponent<Button>();
		this.button.interactable = false;

		// Button and image references are fetched before this wait, so they are ready whenever
		// data arrives.
		while (this.data == null)
		{
			yield return null;
		}

		RectTransform rect = GetComponent<RectTransform>();
		if (rect != null)
		{
			rect.anchoredPosition = this.data.Pos;
		}

		if (!string.IsNullOrEmpty(this.data.Bundle) && !string.IsNullOrEmpty(this.data.Path))
		{
			// loading campaign image
			yield return dmBundleManager.Get().LoadImage("campaign/",
				this.data.Bundle, this.data.Path, this.image,
			(r, m) =>
			{
				if (r)
				{
					// The native size is applied only when the image loaded.
					this.image.SetNativeSize();
				}
			});
		}

		if (string.IsNullOrEmpty(this.data.Url))
		{
			// With no URL, clicks pass through the banner to the UI beneath it.
			this.image.raycastTarget = false;
		}
		else
		{
			this.button.interactable = true;
			this.button.onClick.AddListener(this.OnClick);
		}
	}

	void OnClick()
	{
		var url = this.data.Url;
		// Example: "news/1" becomes "/news/1", then siteURL + "/news/1". Anything starting with
		// "http", including "https", is used as given.
		if (!url.StartsWith("http"))
		{
			if (!url.StartsWith("/"))
			{
				url = "/" + url;
			}
			url = Config.Get().networkConfig.siteURL + url;
		}
		WebViewWindow.Open(this.webviewPrefab, url, null);
	}
}
