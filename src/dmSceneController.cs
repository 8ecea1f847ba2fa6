/*
 * Switches scenes through a spawned SceneChanger prefab and keeps a short history for back
 * navigation. LoadScene instantiates the prefab and hands its dmSceneChanger a callback. When that
 * callback fires, the current scene and setting are pushed onto the history unless going back; the
 * new name, setting and result then become current, the bundle and sound managers are notified,
 * and the transit scene is loaded. LoadPreviousScene pops the history and reloads that entry
 * without pushing, and an empty history falls back to a title setting.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using Title;

public class dmSceneController
{
    /// <summary>
    /// At most four entries are kept; a fifth push drops the oldest.
    /// </summary>
    private const int MAX_SCENE_HISTORY = 4;

    public interface ISceneResult
    {
        string sceneName { get; }
    }
    public interface ISceneSetting
    {
        string sceneName { get; }
    }

    /// <summary>
    /// Used when LoadScene gets no setting, so the current setting and history entries always carry
    /// at least a scene name.
    /// </summary>
    class dmEmptySceneSetting : ISceneSetting
    {
        private string scene_;
        public dmEmptySceneSetting(string scene)
        {
            scene_ = scene;
        }
        public string sceneName
        {
            get
            {
                return scene_;
            }
        }
    }

    /// <summary>
    /// The two-argument constructor lets scene differ from setting.sceneName, because PushScene
    /// passes the stored name separately.
    /// </summary>
    struct HistoryItem
    {
        public string scene;
        public ISceneSetting setting;
        public HistoryItem(ISceneSetting setting)
        {
            this.scene = setting.sceneName;
            this.setting = setting;
        }
        public HistoryItem(string scene, ISceneSetting setting)
        {
            this.scene = scene;
            this.setting = setting;
        }
    }

    LinkedList<HistoryItem> sceneHistories = new LinkedList<HistoryItem>();

    private static dmSceneController instance_;
    private dmSceneController()
    {
        // Starts from the scene that is active when Get is first called, with no setting or
        // result.
        this.sceneName_ = SceneManager.GetActiveScene().name;
    }

    public static dmSceneController Get()
    {
        if (instance_ == null)
        {
            instance_ = new dmSceneController();
        }
        return instance_;
    }
    public static dmSceneController Instance
    {
        get
        {
            return Get();
        }
    }

    string sceneName_;
    ISceneSetting sceneSettting_;
    ISceneResult sceneResult_;

    /// <summary>
    /// シーン名を取得
    /// </summary>
    public string sceneName
    {
        get
        {
            return sceneName_;
        }
    }
    /// <summary>
    /// シーン初期化情報
    /// </summary>
    public ISceneSetting sceneSettting
    {
        get
        {
            return sceneSettting_;
        }
    }
    /// <summary>
    /// シーン結果情報
    /// </summary>
    public ISceneResult sceneResult
    {
        get
        {
            return sceneResult_;
        }
    }

    public void LoadScene(ISceneSetting setting, ISceneResult result = null, System.Action call = null)
    {
        LoadScene(setting.sceneName, setting, result, call);
    }
   
    public void LoadScene(string scene, ISceneSetting setting = null, ISceneResult result = null, System.Action call = null)
    {
        LoadScene(scene, setting, result, call, false);
    }
    /// <summary>
    /// Nothing changes until the changer calls back after its close delay; all state updates and
    /// the transit scene load happen inside that callback.
    /// </summary>
    void LoadScene(string scene, ISceneSetting setting, ISceneResult result, System.Action call, bool loadPrevious)
    {
        if (setting == null)
        {
            setting = new dmEmptySceneSetting(scene);
        }
        // シーン読み込み用のプレハブ
        GameObject objectSceneChanger = Resources.Load<GameObject>("SceneChanger");
        // Prepare GameObject for scene_loader
        GameObject clone = GameObject.Instantiate(objectSceneChanger, Vector3.zero, Quaternion.identity) as GameObject;
        // Scene_Changerに関連つける
        var changer = clone.GetComponent<dmSceneChanger>();
        changer.call = () =>
        {
            // The caller's action runs before the state changes, so it still sees the old scene
            // name and setting.
            if (call != null)
            {
                call();
            }

            // 現在の情報をヒストリに積んで遷移
            if (scene != sceneName_ && !loadPrevious)
            {
                PushScene(sceneName_, sceneSettting_);
            }

            sceneName_ = scene;
            sceneSettting_ = setting;
            sceneResult_ = result;
            dmBundleManager.Get().OnSceneChange();
            dmSe.Instance.OnSceneChange();
            // The fixed transit scene is loaded; the target name is kept only in sceneName_.
            SceneManager.LoadScene("00000_transit_scene");
        };
    }
    public void LoadPreviousScene(ISceneResult sceneResult = null)
    {
        // Pops at once; with an empty history the title scene is loaded.
        var prev = PopScene();
        LoadScene(prev.scene, prev.setting, sceneResult, null, true);
    }

    public string PreviousScene()
    {
        // Peeks without removing; an empty history reports the title setting's scene.
        var prev = PeekScene();
        return prev.scene;
    }
    public ISceneSetting PreviousSceneSetting()
    {
        var prev = PeekScene();
        return prev.setting;
    }

    void PushScene(string scene, ISceneSetting setting)
    {
        // The newest entry goes first. Example: with four entries, a push makes five and the
        // oldest, last, is removed.
        sceneHistories.AddFirst(new HistoryItem(scene, setting));
        if (sceneHistories.Count > MAX_SCENE_HISTORY)
        {
            sceneHistories.RemoveLast();
        }
    }
    HistoryItem PeekScene()
    {
        var node = sceneHistories.First;
        if (node != null)
        {
            return node.Value;
        }

        return new HistoryItem(new dmTitleSetting(Api.Status.Success));
    }

    HistoryItem PopScene()
    {
        var node = sceneHistories.First;
        if (node != null)
        {
            sceneHistories.RemoveFirst();
            return node.Value;
        }

        return new HistoryItem(new dmTitleSetting(Api.Status.Success));
    }
    
    /// <summary>
    /// Calls to this method are omitted unless OUTPUT_DEBUGLOG is defined.
    /// </summary>
    [Conditional("OUTPUT_DEBUGLOG")]
    void LogHistory()
    {
        foreach (var item in this.sceneHistories)
        {
            dmDebug.Log("history:" + item.scene);
        }
    }
}
