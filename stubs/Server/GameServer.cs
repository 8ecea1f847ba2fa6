// Stand-in for the game's server: a plain HTTP server on this machine that answers each API endpoint with a fixed
// reply and serves the spec tables, the manifest, the asset files and the site pages from the folder data/.
// It is not the real server: nothing is stored and the requests are not checked. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public class GameServer : IDisposable
{
    // The address of the URLs in stubs/Firebase/remote_config.json.
    public const string DefaultPrefix = "http://127.0.0.1:8642/";

    readonly HttpListener listener = new HttpListener();
    readonly string dataPath;
    // Replies set by a test's own call ("POST /api/quest/win" → body), used before the files.
    readonly Dictionary<string, string> replies = new Dictionary<string, string>();
    // Every request seen, as "METHOD /path" followed by the body when there is one.
    public readonly List<string> requests = new List<string>();

    public GameServer(string prefix = DefaultPrefix, string dataPath = null)
    {
        this.dataPath = dataPath ?? FindData();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void SetReply(string method, string path, string body)
    {
        lock (replies) { replies[method + " " + path] = body; }
    }

    public void ClearReplies()
    {
        lock (replies) { replies.Clear(); }
        lock (requests) { requests.Clear(); }
    }

    static string FindData()
    {
        foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "stubs", "Server", "data");
                if (Directory.Exists(path)) return path;
            }
        }
        throw new DirectoryNotFoundException("stubs/Server/data");
    }

    void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            try { Answer(context); }
            catch (Exception e) { Console.Error.WriteLine("GameServer: " + e.Message); }
            finally { context.Response.Close(); }
        }
    }

    void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        string path = request.Url.AbsolutePath;
        string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        lock (requests) { requests.Add(request.HttpMethod + " " + path + (body.Length > 0 ? " " + body : "")); }

        string reply;
        lock (replies) { replies.TryGetValue(request.HttpMethod + " " + path, out reply); }
        byte[] data = reply != null ? Encoding.UTF8.GetBytes(reply) : ReadFile(request.HttpMethod, path);
        if (data == null)
        {
            context.Response.StatusCode = 404;
            return;
        }
        context.Response.ContentType = path.EndsWith(".png") ? "image/png" : "application/json; charset=UTF-8";
        context.Response.OutputStream.Write(data, 0, data.Length);
    }

    // /api/<endpoint> → api/<endpoint>.json (api/<endpoint>.post.json first for a POST); any other path → the file.
    byte[] ReadFile(string method, string path)
    {
        string local = Path.Combine(dataPath, Uri.UnescapeDataString(path).TrimStart('/'));
        if (path.StartsWith("/api/"))
        {
            string post = local + ".post.json";
            local = method == "POST" && File.Exists(post) ? post : local + ".json";
        }
        if (!Path.GetFullPath(local).StartsWith(dataPath) || !File.Exists(local)) return null;
        return File.ReadAllBytes(local);
    }

    public void Dispose()
    {
        listener.Close();
    }
}
