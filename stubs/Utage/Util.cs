// Stand-in for Utage's helpers FilePathUtil, AssetBundleHelper and WWWEx (a download with retries). See README.md.
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace Utage
{
    public static class FilePathUtil
    {
        /// <summary>Joins the parts with one '/' between each two.</summary>
        public static string Combine(params string[] paths)
        {
            var result = new StringBuilder();
            foreach (var part in paths)
            {
                if (string.IsNullOrEmpty(part)) continue;
                if (result.Length == 0) { result.Append(part); continue; }
                bool slashEnd = result[result.Length - 1] == '/';
                bool slashStart = part[0] == '/';
                if (slashEnd && slashStart) result.Append(part, 1, part.Length - 1);
                else if (slashEnd || slashStart) result.Append(part);
                else result.Append('/').Append(part);
            }
            return result.ToString();
        }

        /// <summary>Percent-encodes the characters a URL cannot hold as they are (spaces, non-ASCII...).</summary>
        public static string EncodeUrl(string url)
        {
            const string allowed = "-._~:/?#[]@!$&'()*+,;=%";
            var result = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(url))
            {
                char c = (char)b;
                if (b < 0x80 && (char.IsLetterOrDigit(c) || allowed.IndexOf(c) >= 0)) result.Append(c);
                else result.Append('%').Append(b.ToString("X2"));
            }
            return result.ToString();
        }

        /// <summary>Adds a query parameter that changes on every call, so no cache answers for the URL.</summary>
        public static string ToCacheClearUrl(string url)
        {
            return url + (url.IndexOf('?') >= 0 ? "&" : "?") + "cache=" + DateTime.Now.Ticks;
        }
    }

    public enum AssetBundleTargetFlags
    {
        Android,
    }

    public static class AssetBundleHelper
    {
        /// <summary>The game is built for Android.</summary>
        public static AssetBundleTargetFlags RuntimeAssetBundleTarget()
        {
            return AssetBundleTargetFlags.Android;
        }
    }

    /// <summary>Downloads an asset bundle, trying again up to RetryCount times on failure. The version only keys
    /// Unity's cache, which this machine does not keep, so a versioned request is a plain one.</summary>
    public class WWWEx
    {
        readonly string url;
        readonly Hash128 hash;
        readonly bool hasHash;

        public int RetryCount { get; set; }
        public float TimeOut { get; set; }
        public AssetBundle assetBundle { get; private set; }

        public WWWEx(string url)
        {
            this.url = url;
        }

        public WWWEx(string url, Hash128 hash)
        {
            this.url = url;
            this.hash = hash;
            hasHash = true;
        }

        public WWWEx(string url, int version)
        {
            this.url = url;
        }

        public IEnumerator LoadAsync(Action<WWWEx> onComplete, Action<WWWEx> onFailed)
        {
            for (int retry = 0; ; ++retry)
            {
                var request = hasHash ? UnityWebRequestAssetBundle.GetAssetBundle(url, hash, 0) : UnityWebRequestAssetBundle.GetAssetBundle(url);
                yield return request.SendWebRequest();
                bool ok = !request.isNetworkError && !request.isHttpError;
                if (ok) assetBundle = ((DownloadHandlerAssetBundle)request.downloadHandler).assetBundle;
                request.Dispose();
                if (ok)
                {
                    onComplete(this);
                    yield break;
                }
                if (retry >= RetryCount)
                {
                    onFailed(this);
                    yield break;
                }
            }
        }
    }
}
