/*
 * Audio variant of dmResourceData: a coroutine loads its AudioClip from an asset bundle, and the
 * clip stays cached until ClearObject unloads it.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// オーディオリソースデータ
/// </summary>
public class dmAudioResourceData : dmResourceData, JsonTool.IJsonConvetable
{
    private AudioClip clip_;

    // コンストラクタ
    public dmAudioResourceData( string prefix, string bundle, string path)
        : base(prefix, bundle, path)
    {
    }
    /// <summary>
    /// Takes over the clip only when other is itself an audio resource.
    /// </summary>
    public dmAudioResourceData(dmResourceData other)
        : base(other)
    {
        dmAudioResourceData res = (other as dmAudioResourceData);
        if (res != null)
        {
            this.clip_ = res.clip_;
        }
    }

    // アセットバンドルのパスに基づいて、アセットを取得（非同期）
    public override IEnumerator Load()
    {
        // 既にアセットを取得済だった場合には、そのアセットを使う
        if (clip_ != null)
        {
            yield break;
        }

        AssetBundle assetbundle = null;
		bool res = false;
		// The callback hands back the bundle and a success flag. On failure the coroutine ends
		// with clip_ still null.
		yield return dmBundleManager.Get().LoadBundle(prefix, bundle, (p, n, b, r, m) => { assetbundle = b; res = r; });
		if (!res || assetbundle == null)
		{
			// ダウンロードを中断
			yield break;
		}

        // Polls once per frame until the async load finishes. The asset is kept only if it is an
        // AudioClip; otherwise clip_ stays null.
        AssetBundleRequest bundleRequest = assetbundle.LoadAssetAsync<AudioClip>(path);
        while (!bundleRequest.isDone)
        {
            yield return null;
        }

        // 取得したアセットを入れる
        clip_ = bundleRequest.asset as AudioClip;
    }

    // 対象AssetBundleの解放
    public override void ClearObject()
    {
        // 解放
        if (clip_ != null)
        {
            // Unloads the audio data before the base cleanup runs.
            clip_.UnloadAudioData();
            clip_ = null;
        }
        base.ClearObject();
    }

	// オーディオ クリップ
    public AudioClip clip
    {
        get
        {
            return clip_;
        }
    }
}
