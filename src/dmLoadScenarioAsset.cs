/*
 * Loads one scenario asset (text, texture, sound or generic object) from an asset bundle. The
 * constructor first rewrites the requested file info: it maps the path to a bundle path, looks up
 * its manifest hash and builds the bundle info, then ParseLoadPath turns that into the URL to
 * load. LoadAsync downloads the bundle with the manager's retry count and timeout. With
 * download-only priority it drops the bundle and reports completion; otherwise
 * LoadAssetBundleAsync pulls out assets of the type for FileType and LoadAsset stores one of them
 * in the matching field. Unload clears those fields, frees any kept bundle and resets the priority
 * to download-only.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utage;

public class dmLoadScenarioAsset : AssetFileBase
{
    /// <summary>
    /// ConvertAssetFileInfo is static and runs inside the base call, so the base class already sees
    /// the bundle path; LoadPath is worked out only after that.
    /// </summary>
    public dmLoadScenarioAsset(AssetFileManager mangager, AssetFileInfo fileInfo, IAssetFileSettingData settingData, bool bundle_extention) :
        base(mangager, ConvertAssetFileInfo(mangager, fileInfo, settingData, bundle_extention), settingData)
    {
        LoadPath = ParseLoadPath();
    }

    public override bool CheckCacheOrLocal()
    {
        // A server file counts as ready only if Unity's cache holds this URL at the manifest hash
        // of its file name; other storage types always count as ready.
        if (FileInfo.StrageType == AssetFileStrageType.Server)
            return Caching.IsVersionCached(FileInfo.AssetBundleInfo.Url, Hash128.Parse(ManifestUtility.Hash(FileInfo.FileName)));
        else
            return true;
    }

    public override IEnumerator LoadAsync(System.Action onComplete, System.Action onFailed)
    {
        // The flags are reset so a repeated load does not report the result of an earlier one.
        IsLoadEnd = false;
        IsLoadError = false;

        WWWEx www = MakeWWWEx(this.LoadPath);
        www.RetryCount = FileManager.AutoRetryCountOnDonwloadError;
        www.TimeOut = FileManager.TimeOutDownload;
        AssetBundle assetBundle = null;
        // In download-only mode the bundle is fetched only to fill the cache and is unloaded at
        // once. Otherwise it is kept in a local variable, and a null bundle or the error callback
        // calls onFailed.
        yield return www.LoadAsync((w) =>
        {
            if (Priority == AssetFileLoadPriority.DownloadOnly)
            {
                if (w.assetBundle != null)
                {
                    w.assetBundle.Unload(true);
                }
                onComplete();
            }
            else
            {
                assetBundle = w.assetBundle;
                if (assetBundle == null)
                {
                    onFailed();
                }
            }
        }
        , (w) =>
        {
            onFailed();
        }
        );
        
        //エラーじゃなければ完了
        if (assetBundle != null)
        {
            // Runs only when a bundle was actually received, so failure and download-only paths
            // end here.
            yield return LoadAssetBundleAsync(assetBundle, onComplete, onFailed);
        }
    }

    IEnumerator LoadAssetBundleAsync(AssetBundle assetBundle, System.Action onComplete, System.Action onFailed)
    {
        // The request is filtered by the type that GetResourceType returns for FileType, so assets
        // of other types are not returned.
        AssetBundleRequest request = assetBundle.LoadAllAssetsAsync(GetResourceType());
        while (!request.isDone)
            yield return null;
        UnityEngine.Object[] assets = request.allAssets;

        // No asset of the expected type means failure, and the bundle is unloaded together with
        // anything it loaded.
        if (assets == null || assets.Length <= 0)
        {
            SetLoadError("AssetBundleType Error");
            assetBundle.Unload(true);
            onFailed();
        }
        else if (assets.Length == 1)
        {
            // A single asset is used whatever its name.
            LoadAsset(assets[0], onComplete, onFailed);
            assets = null;
            request = null;
            // The bundle is kept only for generic objects when the manager's unload type says so,
            // so Unload can later free it with Unload(true). Otherwise Unload(false) frees the
            // bundle at once and leaves the loaded asset in memory.
            if (FileType == AssetFileType.UnityObject &&
                FileManager.UnloadUnusedType == AssetFileManager.UnloadType.NoneAndUnloadAssetBundleTrue)
            {
                //アンロードするインスタンスが残るので、後でアンロードする
                AssetBundle = assetBundle;
            }
            else
            {
                assetBundle.Unload(false);
            }
        }
        else
        {
            UnityEngine.Object target = null;
            // With several assets, the one whose name matches the load path's file name is chosen.
            // For example "x/bg/room.bundle" gives "room", which matches an asset named
            // "room.png"; the first asset is the fallback.
            string targetAssetName = System.IO.Path.GetFileNameWithoutExtension(LoadPath);
            // Anything from a '?' onward is cut off the name before matching.
            if (targetAssetName.IndexOf('?') >= 0)
                targetAssetName = targetAssetName.Substring(0, targetAssetName.IndexOf('?'));
            foreach (UnityEngine.Object asset in assets)
            {
                if (targetAssetName == System.IO.Path.GetFileNameWithoutExtension(asset.name))
                {
                    target = asset;
                    break;
                }
            }
            if (target == null)
            {
                target = assets[0];
            }
            LoadAsset(target, onComplete, onFailed);
            assets = null;
            request = null;
            if (FileType == AssetFileType.UnityObject &&
                FileManager.UnloadUnusedType == AssetFileManager.UnloadType.NoneAndUnloadAssetBundleTrue)
            {
                //アンロードするインスタンスが残るので、後でアンロードする
                AssetBundle = assetBundle;
            }
            else
            {
                assetBundle.Unload(false);
            }
        }
    }

    /// <summary>
    /// A null asset, or one that is not of the type for FileType, sets the error and calls
    /// onFailed. Otherwise onComplete runs, and IsLoadEnd is set only when the priority is not
    /// download-only.
    /// </summary>
    private void LoadAsset(UnityEngine.Object asset, System.Action onComplete, System.Action onFailed)
    {
        //読み込み完了
        if (asset == null)
        {
            SetLoadError("LoadResource Error");
            onFailed();
            return;
        }

        switch (FileType)
        {
            case AssetFileType.Text:
                this.Text = asset as TextAsset;
                if (null == this.Text)
                {
                    this.SetLoadError("LoadResource Error");
                }
                break;
            case AssetFileType.Texture:
                this.Texture = asset as Texture2D;
                if (null == this.Texture)
                {
                    this.SetLoadError("LoadResource Error");
                }
                break;
            case AssetFileType.Sound:
                this.Sound = asset as AudioClip;
                if (null == this.Sound)
                {
                    this.SetLoadError("LoadResource Error");
                }
                break;
            case AssetFileType.UnityObject:
            default:
                this.UnityObject = asset;
                if (null == this.UnityObject)
                {
                    this.SetLoadError("LoadResource Error");
                }
                break;
        }
        
        if (IsLoadError)
        {
            onFailed();
        }
        else
        {
            if (Priority != AssetFileLoadPriority.DownloadOnly)
                IsLoadEnd = true;
            onComplete();

        }
    }

    /// <summary>
    /// アンロード
    /// </summary>
    public override void Unload()
    {
        // Generic objects are not released here, only dropped from the field; a kept bundle is
        // freed with Unload(true) just below.
        switch (FileType)
        {
            case AssetFileType.Text:
                Resources.UnloadAsset(Text);
                break;
            case AssetFileType.Texture:
                Resources.UnloadAsset(Texture);
                break;
            case AssetFileType.Sound:
                Resources.UnloadAsset(Sound);
                break;
            case AssetFileType.UnityObject:
                break;
        }
        this.Text = null;
        this.Texture = null;
        this.Sound = null;
        this.UnityObject = null;
        if (AssetBundle != null)
        {
            AssetBundle.Unload(true);
            AssetBundle = null;
        }
        IsLoadEnd = false;
        Priority = AssetFileLoadPriority.DownloadOnly;
    }

    protected override string ParseLoadPath()
    {
        // Server and StreamingAssets files load from the bundle URL, run through ToCacheClearUrl
        // and then encoded. If there is no bundle info, an error is logged and the encoded file
        // name is used. Resources files use the plain file name.
        switch (FileInfo.StrageType)
        {
            case AssetFileStrageType.Server:
            case AssetFileStrageType.StreamingAssets:
                if (FileInfo.AssetBundleInfo == null)
                {
                    Debug.LogError("Not found in assetbundle list " + FileName);
                    return FilePathUtil.EncodeUrl(FileName);
                }
                string url = FileInfo.AssetBundleInfo.Url;
                url = FilePathUtil.ToCacheClearUrl(url);
                return FilePathUtil.EncodeUrl(url);

            case AssetFileStrageType.Resources:
            default:
                return FileName;
        }
    }

    //WWW 作成
    WWWEx MakeWWWEx(string path)
    {
        // With a valid hash the download is keyed by that hash; otherwise by the version number.
        // ConvertAssetFileInfo sets the version to 0 when the manifest has no hash.
        if (FileInfo.AssetBundleInfo == null)
        {
            return new WWWEx(path);
        }
        else
        {
            if (FileInfo.AssetBundleInfo.Hash.isValid)
            {
                return new WWWEx(path, FileInfo.AssetBundleInfo.Hash);
            }
            else
            {
                return new WWWEx(path, FileInfo.AssetBundleInfo.Version);
            }
        }
    }

    // アセットのタイプごとにリソースタイプを返す
    System.Type GetResourceType()
    {
        switch (FileType)
        {
            case AssetFileType.Text: return typeof(TextAsset);
            case AssetFileType.Texture: return typeof(Texture2D);
            case AssetFileType.Sound: return typeof(AudioClip);
            case AssetFileType.UnityObject:
            default:
                return typeof(UnityEngine.Object);
        }
    }

    //読み込みエラー
    void SetLoadError(string errorMsg)
    {
        // The load path is added to the error message.
        this.LoadErrorMsg = errorMsg + " : load from " + LoadPath;
        this.IsLoadError = true;
    }

    private static AssetFileInfo ConvertAssetFileInfo(AssetFileManager manager, AssetFileInfo fileInfo, IAssetFileSettingData settingData, bool bundle_extension)
    {
        // ファイルパスからバンドルパスを算出して取得する
        var path = ReplaceResourcePath(fileInfo.FileName, bundle_extension).ToLower();
        var hash = ManifestUtility.Hash(path);
        AssetFileInfo afi = null;
        // The manifest is looked up with the lowercased path; a null hash falls back to version 0.
        if (hash != null)
        {
            afi = new AssetFileInfo(
                path,
                manager.Settings,
                new AssetBundleInfo(ReplaceExstension2Bundle(path, bundle_extension), Hash128.Parse(hash)));
        }
        else
        {
            afi = new AssetFileInfo(
                path,
                manager.Settings,
                new AssetBundleInfo(ReplaceExstension2Bundle(path, bundle_extension), 0));
        }
        return afi;
    }

    private static bool IsCharaIllustFileName(string name)
    {
        // IndexOf returning 0 means the name starts with that prefix; any of the five prefixes
        // returns true.
        if (name.IndexOf("cd_") == 0)
            return true;
        if (name.IndexOf("deck_") == 0)
            return true;
        if (name.IndexOf("gp_") == 0)
            return true;
        if (name.IndexOf("ic_") == 0)
            return true;
        if (name.IndexOf("il_") == 0)
            return true;
        return false;
    }

    private static string ReplaceResourcePath(string path, bool bundle_extension)
    {
        // キャラクター
        if (!bundle_extension)
        {
            // Without bundle extensions, every ".bundle" in the path is removed before the folders
            // are mapped.
            path = path.Replace(".bundle", string.Empty);
        }
        // Only the first matching folder is replaced. Both Ambience and SE map to the same se
        // folder.
        if (path.IndexOf("/Android/Texture/Character/") >= 0)
        {
            return path.Replace("/Android/Texture/Character/", "/chara/");
        }
        // 背景
        if (path.IndexOf("/Android/Texture/BG/") >= 0)
            return path.Replace("/Android/Texture/BG/", "/bg/");
        // イベント
        if (path.IndexOf("/Android/Texture/Event/") >= 0)
            return path.Replace("/Android/Texture/Event/", "/scenario/event/");
        if (path.IndexOf("/Android/Texture/Sprite/") >= 0)
            return path.Replace("/Android/Texture/Sprite/", "/scenario/sprite/");

        // BGM
        if (path.IndexOf("/Android/Sound/BGM/") >= 0)
            return path.Replace("/Android/Sound/BGM/", "/bgm/");
        // 効果音
        if (path.IndexOf("/Android/Sound/Ambience/") >= 0)
            return path.Replace("/Android/Sound/Ambience/", "/se/");
        if (path.IndexOf("/Android/Sound/SE/") >= 0)
            return path.Replace("/Android/Sound/SE/", "/se/");
        // ボイス
        if (path.IndexOf("/Android/Sound/Voice/") >= 0)
            return path.Replace("/Android/Sound/Voice/", "/voice/");

        // エフェクト
        if (path.IndexOf("/Android/Particle/") >= 0)
            return path.Replace("/Android/Particle/", "/scenario/effect/");

        // ムービー
        if (path.IndexOf("/Android/Movie/") >= 0)
            return path.Replace("/Android/Movie/", "/scenario/movie/");
        if (path.IndexOf("/Android/Video/") >= 0)
            return path.Replace("/Android/Video/", "/scenario/video/");

        // Any other path has its platform folder replaced with the scenario folder.
        return path.Replace(UTAGE_PLATFORM_PATH, "/scenario/");
    }

    /// <summary>
    /// 引数の値から拡張子を打ち返す
    /// </summary>
    private static string ReplaceExstension2Bundle(string path, bool bundle_extension)
    {
        // Everything from the last '.' onward is cut off, so "a/b.c/x" becomes "a/b"; a path with
        // no '.' is only lowercased.
        var delimiter = path.LastIndexOf('.');
        var converted = delimiter < 0 ? path.ToLower() : path.ToLower().Substring(0, delimiter);
        if (bundle_extension) {
            converted += ".bundle";
        }
        return converted;
    }

    /// <summary>
    /// Set once in the constructor and used for downloading, matching asset names and error
    /// messages.
    /// </summary>
    private string LoadPath;
    /// <summary>
    /// Holds a bundle only while Unload still needs to free it with Unload(true).
    /// </summary>
    private AssetBundle AssetBundle;

    public const string UTAGE_PLATFORM_PATH = "/Android/";
}
