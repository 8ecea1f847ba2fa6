/*
 * Static coroutines fetch a JSON manifest that maps bundle paths to hash strings. They write each
 * hash to a file under CachePath/manifests and collect in updatefiles the bundles whose version is
 * not in Unity's Caching. LoadFile then downloads that list with LoadRoutineCount worker
 * coroutines. The shared counter runner marks work in progress, and each method waits or returns
 * early while it is above zero. The list must be built first, by LoadHash or ListupDownloadFiles
 * and optionally narrowed by the LoadFileToOnly methods, before LoadFile runs.
 */
using System.Collections.Generic;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;


public class ManifestUtility
{
    /// <summary>
    /// path is a manifest key relative to the asset directory, and hash is text that Hash128.Parse
    /// reads.
    /// </summary>
    public class UpdateFile
    {
        public string path;
        public string hash;

        public UpdateFile( string path,string hash )
        {
            this.path = path;
            this.hash = hash;
        }
    }

    /// <summary>
    /// index is the worker slot doing the download, and path is the bundle it is about to fetch.
    /// </summary>
    public delegate void DisplayDownloadFileCall(int index, string path);

    private const string ManifestsPath = "/manifests-android.json";
    private const string AssetDirectory = "/android/";
    private const int LoadRoutineCount = 4;
    /// <summary>
    /// This is the number of retries after the first attempt, so a file gets up to four tries.
    /// </summary>
    private const int RetryMaxCount = 3;

    /// <summary>
    /// progress_ is the next updatefiles index to hand to a worker. done_ counts finished files,
    /// including those given up after retries. runner counts running coroutines that use this
    /// shared state.
    /// </summary>
    private static int progress_ = 0;
    private static int done_ = 0;
    private static List<UpdateFile> updatefiles = new List<UpdateFile>();
    private static int runner = 0;

    private static DisplayDownloadFileCall displayDownloadFileCall = null;

    public static IEnumerator LoadHash()
    {
        Debug.Log("LoadHash at " + Time.realtimeSinceStartup );
        // If another load is running, this call waits for it to finish and returns without
        // fetching anything itself.
        if (runner > 0)
        {
            while (runner > 0) yield return null;
            yield break;
        }

        string param = string.Empty;
        if ( dmLoadSpec.HasSpecCache("manifests"))
        {
            // The from parameter is one hour before the time recorded for the last manifests load.
            param = "&from=" + TimeFormatter.QueryDateTime(dmLoadSpec.GetSpecCache("manifests").AddHours(-1));
        }

        progress_ = 0;
        ++runner;
        // The tick value makes each request URL differ from the one before.
        var now = "?tick=" + System.DateTime.Now.Ticks.ToString();
        var www = UnityWebRequest.Get(Config.Get().networkConfig.specURL + ManifestsPath + now + param);
        yield return www.SendWebRequest();

        // Every early exit disposes the request and decrements runner; otherwise LoadFile and the
        // other waiters would loop forever.
        if (www.isNetworkError || www.isHttpError || (www.error != null && www.error != string.Empty))
        {
            dmPlayer.Instance.error = dmPlayer.Error.Network;
            dmPlayer.Instance.errorMessage = www.error;
            www.Dispose();
            --runner;
            yield break;
        }

        if ( www.responseCode == dmLoadSpec.HttpNotModified )
        {
            www.Dispose();
            --runner;
            yield break;
        }

        if ( www.downloadHandler.text.Length == 0)
        {
            www.Dispose();
            --runner;
            yield break;
        }

        // The load time is recorded only after a successful, modified, non-empty response.
        dmLoadSpec.SetSpecCache("manifests");

        var parser = new JsonAsyncParser(www.downloadHandler.text);
        while (parser.isRunning) yield return null;

        JSONObject json = parser.json;
        // The manifest map may arrive at the root or under a "manifests" field.
        if (json.IsObject && json.HasField("manifests"))
        {
            json = json["manifests"];
        }

        updatefiles.Clear();
        var time = Time.realtimeSinceStartup;
        // keys and list are parallel, so entry i pairs a path with its hash.
        for (var i = 0; i < json.Count; ++i)
        {
            var key = json.keys[i];
            var val = json.list[i];
            // Each hash file is rewritten whether or not the bundle needs downloading. Other
            // cached versions of an uncached key are cleared before it is queued.
            if (!Caching.IsVersionCached(Config.Get().networkConfig.assetURL + AssetDirectory + key, Hash128.Parse(val.str)))
            {
                Caching.ClearOtherCachedVersions(key, Hash128.Parse(val.str));
                updatefiles.Add(new ManifestUtility.UpdateFile(key, val.str));
            }
            WriteHash(key, val.str);
            var tick = Time.realtimeSinceStartup;
            // The loop yields once 0.125 s of real time has passed since the last yield, which
            // spreads a long manifest over several frames.
            if (tick - time > 0.125f)
            {
                time = tick;
                yield return null;
            }
        }

        www.Dispose();
        --runner;
    }

    /// <summary>
    /// Rebuilds updatefiles from the per-scene hash files alone, with no network request unless
    /// none exist. In that case ListupDownloadFiles runs first to write them. This does nothing
    /// while runner is above zero.
    /// </summary>
    public static IEnumerator LoadFileToOnlySceneData()
    {
        if (runner > 0)
        {
            yield break;
        }

        var files = Directory.Exists(dmParams.CachePath + "/manifests/scene/") ? Directory.GetFiles(dmParams.CachePath + "/manifests/scene/") : new string[0];
        if ( files == null || files.Length == 0)
        {
            Debug.LogError("manifests/scene/ FILES EMPTY");
            yield return ListupDownloadFiles();
            files = Directory.Exists(dmParams.CachePath + "/manifests/scene/") ? Directory.GetFiles(dmParams.CachePath + "/manifests/scene/") : new string[0];
        }

        updatefiles.Clear();
        foreach (var file in files)
        {
            // A file ".../manifests/scene/town" gives the key "scene/town", which Hash maps back
            // to that same file.
            var key = "scene/" + Path.GetFileNameWithoutExtension(file);
            var hash = Hash(key);
            if ( hash == null)
            {
                Debug.LogError(key + " HASH DATA IS EMPTY" );
                continue;
            }

            if (!Caching.IsVersionCached(Config.Get().networkConfig.assetURL + AssetDirectory + key, Hash128.Parse(hash)))
            {
                updatefiles.Add(new ManifestUtility.UpdateFile(key, hash));
            }
        }
    }

    /// <summary>
    /// Narrows the current updatefiles in place to paths that start with a requireAssets prefix. An
    /// empty or missing list falls back to the "scene/" prefix.
    /// </summary>
    public static IEnumerator LoadFileToOnlyCriticalData()
    {
        if (runner > 0)
        {
            yield break;
        }

        var requireAssets = Config.Get().requireAssets;
        if ( requireAssets != null && requireAssets.Count == 0)
        {
            requireAssets = null;
            Debug.LogError("requireAssets is empty");
        }

        // The loop walks backward so that RemoveAt does not shift an unvisited entry into the
        // index just checked.
        for ( var i = updatefiles.Count - 1; i >= 0; --i )
        {
            var file = updatefiles[i];

            var availableFile = false;
            if ( requireAssets != null)
            {
                foreach (var requireAsset in requireAssets)
                {
                    if (file.path.StartsWith(requireAsset))
                    {
                        availableFile = true;
                        break;
                    }
                }  
            }
            else
            {
                availableFile = file.path.StartsWith("scene/");
            }

            if (!availableFile)
            {
                updatefiles.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Does the same fetch as LoadHash, with three differences: it waits for running work instead
    /// of skipping, sends no from parameter and does not update the spec cache. It also resets
    /// done_ and builds the list without yielding between entries.
    /// </summary>
    public static IEnumerator ListupDownloadFiles()
    {
        while (runner > 0) yield return null;

        progress_ = 0;
        done_ = 0;

        ++runner;
        var now = "?tick=" + System.DateTime.Now.Ticks.ToString();
        var www = UnityWebRequest.Get(Config.Get().networkConfig.specURL + ManifestsPath + now);
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError || (www.error != null && www.error != string.Empty))
        {
            dmPlayer.Instance.error = dmPlayer.Error.Network;
            dmPlayer.Instance.errorMessage = www.error;
            www.Dispose();
            --runner;
            yield break;
        }

        if (www.responseCode == dmLoadSpec.HttpNotModified)
        {
            www.Dispose();
            --runner;
            yield break;
        }

        if (www.downloadHandler.text.Length == 0)
        {
            www.Dispose();
            --runner;
            yield break;
        }

        var parser = new JsonAsyncParser(www.downloadHandler.text);
        while (parser.isRunning) yield return null;

        JSONObject json = parser.json;
        if (json.IsObject && json.HasField("manifests"))
        {
            json = json["manifests"];
        }

        updatefiles.Clear();
        for ( var i = 0; i < json.Count; ++i )
        {
            var key = json.keys[i];
            var val = json.list[i].str;

            var hash = Hash128.Parse(val);

            WriteHash(key, val);

            if (!Caching.IsVersionCached(Config.Get().networkConfig.assetURL + AssetDirectory + key, hash))
            {
                updatefiles.Add(new ManifestUtility.UpdateFile(key, val));
            }
            
        }

        www.Dispose();
        --runner;
    }

    /// <summary>
    /// Sorting makes the workers claim files in path order. The callback receives (done_, total,
    /// summed worker progress); that sum runs from 0 to LoadRoutineCount, not 0 to 1.
    /// </summary>
    public static IEnumerator LoadFile(MonoBehaviour behaviour, System.Action<int, int, float> call = null)
    {
        while (runner > 0) yield return null;

        updatefiles.Sort((ManifestUtility.UpdateFile f1, ManifestUtility.UpdateFile f2) => { return f1.path.CompareTo(f2.path); } );

        progress_ = 0;
        done_ = 0;

        var progressList = new float[LoadRoutineCount];

        for(var i = 0; i < LoadRoutineCount; ++i)
        {
            progressList[i] = 0.0f;
            behaviour.StartCoroutine(LoadFile(progressList, i));
            // runner rises once per worker, and each worker lowers it on exit, so the loop below
            // ends when the last worker finishes.
            ++runner;
        }


        while( runner > 0)
        {
            // The yield comes first, so the callback runs at least once, even when there is
            // nothing to download.
            yield return null;
            var sum = 0.0f;
            foreach( var progress in progressList)
            {
                sum += progress;
            }

            if( call != null)
            {
                call(done_, updatefiles.Count, sum);
            }
        }
    }

    /// <summary>
    /// Worker loop: it claims the next index from progress_ unless it is retrying the previous one.
    /// Workers run on the main thread, so the claim and the increment are never interleaved.
    /// </summary>
    private static IEnumerator LoadFile( float[] progressList, int progressIndex )
    {
        // One tick value is shared by every request this worker makes.
        var now = "?tick=" + System.DateTime.Now.Ticks.ToString();
        bool retry = false;

        var retryCount = RetryMaxCount;
        int progress = 0;

        while ( true )
        {
            if ( !retry )
            {
                progress = progress_;
                ++progress_;
            }

            if (progress >= updatefiles.Count)
            {
                break;
            }

            // A bundle that dmBundleManager already reports as held is skipped without a download.
            if( dmBundleManager.Get().HasBundle(string.Empty, updatefiles[progress].path) )
            {
                retry = false;
                retryCount = RetryMaxCount;
                continue;
            }

            if (displayDownloadFileCall != null)
            {
                displayDownloadFileCall(progressIndex, updatefiles[progress].path);
            }

            var url = Config.Get().networkConfig.assetURL + AssetDirectory + updatefiles[progress].path + now;
            var www = UnityWebRequestAssetBundle.GetAssetBundle(url, Hash128.Parse(updatefiles[progress].hash), 0);
            var op = www.SendWebRequest();

            while (!op.isDone)
            {
                progressList[progressIndex] = www.downloadProgress;
                yield return null;
            }

            // Success is judged by whether the Unity cache now holds this version, not by the
            // request result.
            bool r = Caching.IsVersionCached(url, Hash128.Parse(updatefiles[progress].hash));

            if ( r )
            {
                done_++;
                retryCount = RetryMaxCount;
                retry = false;
            }
            else if ( retryCount > 0 )
            {
                --retryCount;
                retry = true;
            }
            else
            {
                // Once retries run out, the worker logs the versions cached under the bundle name,
                // counts the file as done and moves on.
                var bundle = ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;
                var bundleName = bundle == null ? System.IO.Path.GetFileNameWithoutExtension( updatefiles[progress].path ) : bundle.name;
                var hasHashBuffer = string.Empty;
                var hashList = new List<Hash128>();
                Caching.GetCachedVersions(bundleName, hashList);
                foreach (var hash in hashList)
                {
                   hasHashBuffer += "\n" + hash.ToString();
                }
                Debug.LogErrorFormat("{0} Cached FAILED\nHASH:{1}[{2}] {4}\n{3}", url, bundleName, updatefiles[progress].hash, hasHashBuffer, bundle == null ?  "LOAD FAILED" : "LOAD SUCCESS" );

                retryCount = RetryMaxCount;
                retry = false;
                done_++;
            }

            var assetbundle = ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;
            if (assetbundle != null)
            {
                // Passing true also unloads objects loaded from the bundle; only the cache entry
                // is kept.
                assetbundle.Unload(true);
            }

            www.Dispose();
        }
        --runner;
    }

    /// <summary>
    /// For example "x/android/Scene/Town.bundle" becomes "scene/town" and is written to
    /// CachePath/manifests/scene/town. This returns false when the target would land outside the
    /// manifests directory or writing fails; a failed write also sets the player error.
    /// </summary>
    private static bool WriteHash(string path, string hash)
    {
        int pos = path.IndexOf(AssetDirectory );
        if (pos >= 0)
        {
            path = path.Substring(pos + AssetDirectory.Length);
        }
        pos = path.LastIndexOf(".bundle");
        if ( pos >= 0)
        {
            path = path.Substring(0, pos);
        }
        var filePath = dmParams.CachePath + "/manifests/" + path.ToLower();
        if (!IsInManifestsDirectory(filePath))
        {
            return false;
        }

        try
        {
            MakeDirectryPath(filePath);
            System.IO.File.WriteAllText(filePath, hash);
            return true;
        }
        catch(System.Exception e )
        {
            dmPlayer.Instance.error = dmPlayer.Error.IO;
            dmPlayer.Instance.errorMessage = e.Message;
            return false;
        }
    }

    /// <summary>
    /// Both paths are made absolute first, so a key whose ".." segments resolve outside the base
    /// directory is rejected. baseDir keeps its trailing separator, so a sibling folder whose name
    /// merely begins with "manifests" does not match.
    /// </summary>
    private static bool IsInManifestsDirectory(string filePath)
    {
        var baseDir = Path.GetFullPath(dmParams.CachePath + "/manifests/");
        var fullPath = Path.GetFullPath(filePath);
        return fullPath.StartsWith(baseDir, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Only '/' is treated as a separator, and a path with no '/' after its first character creates
    /// nothing.
    /// </summary>
    private static void MakeDirectryPath(string path)
    {
        int pos = path.LastIndexOf('/');
        if ( pos > 0)
        {
            var dir = path.Substring(0, pos);
            System.IO.Directory.CreateDirectory(dir);
        }
    }
    
    /// <summary>
    /// Normalizes a path to a manifest key. For example "/android//Scene/Town.bundle" gives
    /// "scene/town". ".bundle" is removed only when it is the last extension.
    /// </summary>
    private static string ConvertPath(string path)
    {
        int pos = path.IndexOf(AssetDirectory);
        if (pos >= 0)
        {
            path = path.Substring(pos + AssetDirectory.Length);
        }
        if (path.StartsWith("/"))
        {
            path = path.Substring(1);
        }

        if (path.Contains("//"))
        {
            path = path.Replace("//", "/");
        }

        pos = path.LastIndexOf('.');
        if ( pos > 0)
        {
            var ext = path.Substring(pos);
            if (ext == ".bundle")
            {
                path = path.Substring(0, pos);
            }
        }
        return path.ToLower();
    }

    /// <summary>
    /// Returns the stored hash text, or null when the file is missing, resolves outside the
    /// manifests directory or cannot be read.
    /// </summary>
    public static string Hash(string path)
    {
        var filePath = dmParams.CachePath + "/manifests/" + ConvertPath( path );
        if (!System.IO.File.Exists( filePath ) )
        {
            return null;
        }

        try
        {
            if (!IsInManifestsDirectory(filePath))
            {
                return null;
            }
            return System.IO.File.ReadAllText(filePath);
        }
        catch 
        {
            return null;
        }
    }

    public static int progress
    {
        // Each worker increments progress_ once more as it finds the list exhausted, so with 10
        // files and four workers the final value is 14.
        get {return progress_; }
    }

    public static int total
    {
        get { return updatefiles.Count; }
    }

    public static void SetDisplayDownloadFileCall( DisplayDownloadFileCall call )
    {
        displayDownloadFileCall = call;
    }

}
