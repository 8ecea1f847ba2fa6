// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest and its handlers) and WWW.EscapeURL, over real HTTP
// (System.Net.Http). SendWebRequest completes the request before it returns (the operation is done at once);
// file:// URLs read local files. Asset bundle and texture requests give AssetBundle/Texture2D objects made from the
// plain files (see AssetBundle in Assets.cs); bundles asked for with a hash go through Caching. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }

    public class DownloadHandler : IDisposable
    {
        byte[] m_Data;

        public byte[] data { get { return m_Data; } }
        public string text
        {
            get
            {
                if (m_Data == null) return null;
                int skip = m_Data.Length >= 3 && m_Data[0] == 0xEF && m_Data[1] == 0xBB && m_Data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Data, skip, m_Data.Length - skip);
            }
        }

        internal virtual void Receive(UnityWebRequest request, byte[] body)
        {
            m_Data = body;
        }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable flag is ignored in this stub; in Unity it decides whether the texture's
        /// pixel data stays readable from script after loading.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }

        public Texture2D texture { get; private set; }

        internal override void Receive(UnityWebRequest request, byte[] body)
        {
            base.Receive(request, body);
            if (body == null || request.responseCode >= 400) return;
            Texture2D t = new Texture2D(2, 2);
            if (t.LoadImage(body))
            {
                t.name = Caching.BundleName(request.url);
                texture = t;
            }
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        internal readonly bool m_HasHash;
        internal readonly Hash128 m_Hash;

        /// <summary>
        /// The crc argument is ignored in this stub, so no checksum is ever checked; in Unity a
        /// nonzero crc makes a bundle whose CRC does not match fail to load.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { }
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) { m_HasHash = true; m_Hash = hash; }

        public AssetBundle assetBundle { get; private set; }

        internal override void Receive(UnityWebRequest request, byte[] body)
        {
            base.Receive(request, body);
            if (body == null || request.responseCode >= 400) return;
            string name = Path.GetFileName(new Uri(request.url).AbsolutePath);
            assetBundle = AssetBundle.FromBytes(name, body);
            if (m_HasHash) Caching.Store(request.url, m_Hash, body);
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";

        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        UnityWebRequestAsyncOperation m_Operation;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }
        public string method { get; set; }
        // Seconds; 0 means no time limit.
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public bool isDone { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }
        /// <summary>
        /// Only 0 or 1 here, since the request finishes inside SendWebRequest; Unity reports
        /// fractional progress while a download is under way.
        /// </summary>
        public float downloadProgress { get { return isDone ? 1f : 0f; } }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }

        public void SetRequestHeader(string name, string value)
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            m_RequestHeaders[name] = value;
        }
        public string GetResponseHeader(string name)
        {
            string v;
            return m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out v) ? v : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent");
            m_Operation = new UnityWebRequestAsyncOperation();
            Perform();
            isDone = true;
            m_Operation.Complete();
            return m_Operation;
        }

        void Perform()
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                Fail("Cannot resolve destination host");
                return;
            }
            byte[] body = null;
            if (uri.IsFile)
            {
                string path = uri.LocalPath;
                if (!File.Exists(path)) { Fail("Cannot connect to destination host"); return; }
                body = File.ReadAllBytes(path);
                responseCode = 200;
                m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "Content-Length", body.Length.ToString() } };
            }
            else if (CachedBundle(out body))
            {
                responseCode = 200;
                m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                try
                {
                    using (var req = new HttpRequestMessage(new HttpMethod(method ?? kHttpVerbGET), uri))
                    {
                        string contentType = null;
                        foreach (var h in m_RequestHeaders)
                        {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) contentType = h.Value;
                            else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        if (uploadHandler != null && uploadHandler.data != null)
                        {
                            var content = new ByteArrayContent(uploadHandler.data);
                            content.Headers.TryAddWithoutValidation("Content-Type", contentType ?? uploadHandler.contentType ?? "application/octet-stream");
                            req.Content = content;
                            uploadedBytes = (ulong)uploadHandler.data.Length;
                        }
                        using (var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
                        using (HttpResponseMessage resp = s_Client.Send(req, HttpCompletionOption.ResponseContentRead, cts.Token))
                        {
                            responseCode = (long)resp.StatusCode;
                            m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            foreach (var h in resp.Headers) m_ResponseHeaders[h.Key] = string.Join(", ", h.Value);
                            foreach (var h in resp.Content.Headers) m_ResponseHeaders[h.Key] = string.Join(", ", h.Value);
                            using (var s = resp.Content.ReadAsStream(cts.Token))
                            using (var ms = new MemoryStream())
                            {
                                s.CopyTo(ms);
                                body = ms.ToArray();
                            }
                            if (responseCode >= 400)
                            {
                                isHttpError = true;
                                error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase;
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    Fail("Request timeout");
                    return;
                }
                catch (HttpRequestException e)
                {
                    Fail(e.InnerException != null ? "Cannot connect to destination host: " + e.InnerException.Message : e.Message);
                    return;
                }
            }
            downloadedBytes = (ulong)(body == null ? 0 : body.Length);
            if (downloadHandler != null) downloadHandler.Receive(this, body);
        }

        // A bundle asked for with a hash that Caching already holds is read from there.
        bool CachedBundle(out byte[] body)
        {
            body = null;
            DownloadHandlerAssetBundle h = downloadHandler as DownloadHandlerAssetBundle;
            if (h == null || !h.m_HasHash || !Caching.IsVersionCached(url, h.m_Hash)) return false;
            body = File.ReadAllBytes(Caching.CachedFile(url, h.m_Hash));
            return true;
        }

        void Fail(string message)
        {
            isNetworkError = true;
            error = message;
            responseCode = 0;
        }

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) { return GetAssetBundle(uri, 0u); }
        public static UnityWebRequest GetAssetBundle(string uri, uint crc)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null);
        }
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, hash, crc), null);
        }
    }
}

namespace UnityEngine
{
    public class WWW
    {
        // Form-style escaping in UTF-8 (a space becomes '+').
        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.Length == 0) return "";
            return System.Web.HttpUtility.UrlEncode(s, e);
        }
    }
}
