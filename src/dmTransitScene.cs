/*
 * Loads a target scene, which is either built into the app or packaged in a downloaded scene
 * bundle. Start frees memory and takes the name from dmSceneController when none is set. For
 * bundle scenes it waits for the cache, loads the shared common bundle once into a static field,
 * then loads the scene's own bundle and checks that it holds scenes. A loading view appears only
 * when some bundle is not cached yet. Any failed load runs ErrorSequence, which shows two dialogs
 * in turn and then returns to the title with a fatal status. ClearCache releases the shared
 * bundle.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Sceneの遷移
/// </summary>
public class dmTransitScene : MonoBehaviour
{
    /// <summary>
    /// ロード画面
    /// </summary>
	public dmLoadingParts LoadingParts;

    /// <summary>
    /// 共通Bundle
    /// </summary>
    private static AssetBundle common = null;

    /// <summary>
    /// Assetsに同梱しているシーン
    /// </summary>
    private static readonly string[] builtinScenes =
	{
		"00000_splash",
		"00100_title",
		"00000_transit_scene",
        "00300_download",
		"00000_timeline_scene",
		"02200_utageScenario"
	};

    /// <summary>
    /// 表示するシーン名
    /// </summary>
    public string sceneName = string.Empty;

	/// <summary>
	/// 開始処理
	/// </summary>
	private IEnumerator Start ()
    {
		/// メモリのほとんどを使っているようなので、ここでGC
		System.GC.Collect ();
		// Unused assets are released before the next scene's bundles load.
		Resources.UnloadUnusedAssets ();


		/// 表示Sceneの指定がない場合は、次Sceneに
		if (string.IsNullOrEmpty (sceneName)) {
			sceneName = dmSceneController.Instance.sceneName;
		}

        /// Assetsに同梱しているシーンならば、そのままLoadScene
        if (isBuiltinScene(sceneName)) {
						// Built-in scenes skip every bundle step, including the cache wait.
						SceneManager.LoadScene(sceneName);
				}
				else {
						bool nowloading = false;
            //iOS環境で書き込み権限がない時（端末再起動後等で発生の報告あり）はCachingReady=falseとなる
            if (!Caching.ready)
            {
                nowloading = true;
                LoadingParts.gameObject.SetActive(true);
                // This loop polls once per frame until the cache becomes ready, with no timeout.
                for (; ; )
                {
                    if (Caching.ready) { break; }
                    yield return null;
                }
            }

            //	共通Bundleロード
            if (common == null) {
								// The common bundle is loaded only on the first non-built-in
								// transition and is kept across scenes until ClearCache.
								if (!dmBundleManager.Get ().HasCache ("scene/", "scene_common")) {
										nowloading = true;
                    LoadingParts.gameObject.SetActive(true);
                }
								yield return dmBundleManager.Get ().LoadBundle ("scene/", "scene_common",
             delegate (string prefix, string name, AssetBundle bundle, bool result, string message) {
            common = bundle;
        }
            );

                if (common == null) {
										/// ダウンロードが失敗

										/// 通信エラー表記
										yield return ErrorSequence ();
										yield break;
								}
						}
						// The bundle name is the lower-cased scene name, while LoadScene below
						// uses the name as given.
						if (!dmBundleManager.Get ().HasCache ("scene/", sceneName.ToLower ())) {
								nowloading = true;
                LoadingParts.gameObject.SetActive(true);
            }

            AssetBundle sceneBundle = null;
            yield return dmBundleManager.Get().LoadBundle("scene/", sceneName.ToLower(),
                            delegate (string prefix, string name, AssetBundle bundle, bool result, string message) {
            sceneBundle = bundle;
        }
            );
            if (sceneBundle == null) {
						/// ダウンロードが失敗
						
								/// 通信エラー表記
								yield return ErrorSequence ();
								yield break;
						}

            // The loading view is hidden once both loads have succeeded.
            if (nowloading) {
								LoadingParts.gameObject.SetActive (false);
						}

						/// ダウンロードしたBundleはScene用のものでなくてはならない
						if (!sceneBundle.isStreamedSceneAssetBundle) {
								/// 怪しいのでエラー
								yield return ErrorSequence ();
								yield break;
						}

						/// 問い合わせたなかで一致するものがあればそのアセットバンドルのシーンを読み込む
						SceneManager.LoadScene (sceneName);
				}
	}

    /// <summary>
    /// エラー発生処理
    /// </summary>
    private IEnumerator ErrorSequence()
    {
		/// 通信エラー表記
		dmConfirmDialog dialog = dmConfirmDialog.Create("通信エラーが発生しました。\\n通信環境の良いところでプレイしてください。", "閉じる", false, true);
        // Each dialog is awaited until it is closed, so the title transition starts only after the
        // player has dismissed both.
        while (!dialog.closed)
        {
            yield return null;
        }

		/// タイトルに戻す通知
		dialog = dmConfirmDialog.Create("タイトルに戻ります。", "閉じる", false, true);
        while (!dialog.closed)
        {
            yield return null;
        }

		//	ほぼ反射的な操作なので、確認ページは経由しない
		dmSceneController.Instance.LoadScene(new Title.dmTitleSetting(Api.Status.Fatal), null, null);
	}

    /// <summary>
    /// 指定のSceneがAssetsに同梱しているものならばTrue
    /// </summary>
    public bool isBuiltinScene(string scene)
    {
        // Matching is exact and case-sensitive.
        foreach (string builtinScene in builtinScenes) {
            if (builtinScene == scene) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 更新処理
    /// </summary>
	private void Update()
	{
	}

    /// <summary>
    /// キャッシュクリア
    /// </summary>
    public static void ClearCache()
    {
        if (common == null)
        {
            return;
        }
        // Unload(true) also destroys objects already loaded from the bundle. Resetting the field
        // makes the next transition load the bundle again.
        common.Unload(true);
        common = null;
    }
}
