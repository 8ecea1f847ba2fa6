// Stand-in for Utage's asset file system: AssetFileManager, AssetFileManagerSettings, CustomLoadManager,
// AssetFileInfo, AssetBundleInfo, AssetFileBase and their enums. Nothing loads files by itself here; a file class
// derived from AssetFileBase (the game's dmLoadScenarioAsset) does its own loading. See README.md.
using System.Collections;
using UnityEngine;

namespace Utage
{
    public enum AssetFileType
    {
        Text,
        Texture,
        Sound,
        UnityObject,
    }

    public enum AssetFileStrageType
    {
        Server,
        StreamingAssets,
        Resources,
    }

    public enum AssetFileLoadPriority
    {
        DownloadOnly = 1,
    }

    public interface IAssetFileSettingData
    {
    }

    public class AssetFileManagerSettings
    {
        public enum LoadType
        {
            Server = 1,
        }

        public LoadType LoadTypeSetting { get; set; }
    }

    public delegate void FindAsset(AssetFileManager mangager, AssetFileInfo fileInfo, IAssetFileSettingData settingData, ref AssetFileBase asset);

    /// <summary>Lets the game supply its own file class for a file (OnFindAsset).</summary>
    public class CustomLoadManager
    {
        public FindAsset OnFindAsset;
    }

    public class AssetFileManager : MonoBehaviour
    {
        public enum UnloadType
        {
            UnloadUnused,
            NoneAndUnloadAssetBundleTrue,
        }

        static readonly CustomLoadManager customLoadManager = new CustomLoadManager();
        static readonly AssetFileManagerSettings settings = new AssetFileManagerSettings();

        public AssetFileManagerSettings Settings { get { return settings; } }
        public UnloadType UnloadUnusedType = UnloadType.UnloadUnused;
        public int AutoRetryCountOnDonwloadError = 5;
        public float TimeOutDownload = 10.0f;

        public static CustomLoadManager GetCustomLoadManager()
        {
            return customLoadManager;
        }

        public static void InitLoadTypeSetting(AssetFileManagerSettings.LoadType loadTypeSetting)
        {
            settings.LoadTypeSetting = loadTypeSetting;
        }
    }

    /// <summary>Where an asset bundle is and which version or hash it has.</summary>
    public class AssetBundleInfo
    {
        public string Url { get; private set; }
        public Hash128 Hash { get; private set; }
        public int Version { get; private set; }

        public AssetBundleInfo(string url, Hash128 hash)
        {
            Url = url;
            Hash = hash;
        }

        public AssetBundleInfo(string url, int version)
        {
            Url = url;
            Version = version;
        }
    }

    public class AssetFileInfo
    {
        public string FileName { get; private set; }
        public AssetFileType FileType { get; private set; }
        public AssetFileStrageType StrageType { get; private set; }
        public AssetBundleInfo AssetBundleInfo { get; private set; }

        /// <summary>The type follows the file's extension; a URL or the Server load type means the file is on the server.</summary>
        public AssetFileInfo(string path, AssetFileManagerSettings settings, AssetBundleInfo assetBundleInfo)
        {
            FileName = path;
            AssetBundleInfo = assetBundleInfo;
            FileType = TypeOf(System.IO.Path.GetExtension(path).ToLowerInvariant());
            StrageType = path.Contains("://") || (settings != null && settings.LoadTypeSetting == AssetFileManagerSettings.LoadType.Server)
                ? AssetFileStrageType.Server : AssetFileStrageType.Resources;
        }

        static AssetFileType TypeOf(string extension)
        {
            switch (extension)
            {
                case ".png": case ".jpg": case ".jpeg": case ".tga":
                    return AssetFileType.Texture;
                case ".wav": case ".ogg": case ".mp3": case ".m4a":
                    return AssetFileType.Sound;
                case ".txt": case ".csv": case ".tsv": case ".json": case ".bytes": case ".xml":
                    return AssetFileType.Text;
                default:
                    return AssetFileType.UnityObject;
            }
        }
    }

    /// <summary>One asset file; the loading itself is left to the derived class.</summary>
    public abstract class AssetFileBase
    {
        /// <summary>
        /// The settingData argument is ignored in this stub, unlike Utage, whose AssetFileBase
        /// keeps it as its SettingData.
        /// </summary>
        protected AssetFileBase(AssetFileManager mangager, AssetFileInfo fileInfo, IAssetFileSettingData settingData)
        {
            FileManager = mangager;
            FileInfo = fileInfo;
        }

        public AssetFileManager FileManager { get; private set; }
        public AssetFileInfo FileInfo { get; private set; }
        public string FileName { get { return FileInfo.FileName; } }
        public AssetFileType FileType { get { return FileInfo.FileType; } }
        public AssetFileLoadPriority Priority { get; set; }

        public bool IsLoadEnd { get; protected set; }
        public bool IsLoadError { get; protected set; }
        public string LoadErrorMsg { get; protected set; }

        public TextAsset Text { get; protected set; }
        public Texture2D Texture { get; protected set; }
        public AudioClip Sound { get; protected set; }
        public Object UnityObject { get; protected set; }

        public abstract bool CheckCacheOrLocal();
        public abstract IEnumerator LoadAsync(System.Action onComplete, System.Action onFailed);
        public abstract void Unload();

        protected virtual string ParseLoadPath()
        {
            return FileName;
        }
    }
}
