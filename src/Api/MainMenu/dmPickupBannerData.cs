/*
 * Describes one pickup banner: an image path and a target that is either a scene name or a URL,
 * chosen by "type". LoadBanner downloads the image as a texture once, and FreeManagedResource
 * destroys that texture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static JsonTool;
using UnityEngine;
using UnityEngine.Networking;

namespace Api.MainMenu {
public class dmPickupBannerData : dmResourceDisposable, IJsonConvetable {
    public enum TransitType {
        scene,
        url,
    }
    
    public string banner;
    public dmPickupBannerData.TransitType type;
    public string scene;
    public string url;
    private Texture2D texture_;
    public Texture2D bannerTexture {
        get { return texture_; }
    }
    private bool loading_;

    public dmPickupBannerData() {
    }

    public string bannerUrl {
        get { return GetUrl(banner); }
    }
    public string Url {
        get { return GetUrl(url); }
    }

    /// <summary>
    /// Returns at once when the texture already exists. If another coroutine is loading, it waits
    /// frame by frame and returns if that load succeeded; otherwise it starts its own request.
    /// </summary>
    public IEnumerator LoadBanner() {
        if(texture_ != null) {
            yield break;
        }
        while(loading_) {
            yield return null;
            if(texture_ != null) {
                yield break;
            }
        }
        loading_ = true;
        var www = UnityWebRequestTexture.GetTexture(bannerUrl);
        yield return www.SendWebRequest();
        loading_ = false;
        // A failed request leaves the texture null, so a later call tries again.
        if(!(www.isNetworkError || www.isHttpError)) {
            texture_ = (www.downloadHandler as DownloadHandlerTexture).texture;
        }
        www.Dispose();
    }

    /// <summary>
    /// Strings starting with "http" pass through unchanged. A relative path gets a leading slash if
    /// it lacks one and is prefixed with the site URL, so "img/a.png" becomes siteURL +
    /// "/img/a.png".
    /// </summary>
    private string GetUrl(string url) {
        if(url == null) return null;
        if(url.IndexOf("http") == 0) return url;
        if(url[0] != '/') url = "/" + url;
        return Config.Get().networkConfig.siteURL + url;
    }

    public bool Parse(JSONObject json) {
        if (!json.IsObject) return false;
        // The presence of banner and type is checked first. Only the field that the type selects
        // is then required.
        if (!json.GetField("banner")) return Log("banner not found", false);
        if (!json.GetField("type")) return Log("type not found", false);
        if (!json.GetField(ref banner, "banner")) return Log("banner broken", false);
        if (!TryParse(json["type"], ref type)) return Log("type broken", false);
        switch(type) {
            case TransitType.scene:
                if (!json.GetField(ref scene, "scene")) return Log("scene broken", false);
                break;
            case TransitType.url:
                if (!json.GetField(ref url, "url")) return Log("url broken", false);
                break;
        }
        return true;
    }

    public void Write(Writer writer) {
        writer.BeginObject();
        writer.Write("banner", banner);
        writer.Write("type", type.ToString());
        switch (type) {
            case TransitType.scene:
                writer.Write("scene", scene);
                break;
            case TransitType.url:
                writer.Write("url", url);
                break;
        }
        writer.EndObject();
    }

    protected override void FreeUnmanagedResource() {
    }

    protected override void FreeManagedResource() {
        if(texture_ != null) {
            UnityEngine.Object.Destroy(texture_);
            texture_ = null;
        }
    }
}
}
