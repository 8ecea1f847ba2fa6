/*
 * Lets the player post a fixed message plus optional text with two images, and reports the outcome
 * through a callback. Start blocks input while the config asset loads, falls back to defaults if
 * needed, and then shows the fixed message. Posting runs as a coroutine: each image is fetched
 * from a local cache or the site, cached, and uploaded, and the collected media ids go with the
 * normalized text to statuses/update. Failures and the final success all go through Close, which
 * fires the callback once with the success flag and parsed tweet, and then destroys the dialog.
 * The interactive property ties the button state to a connecting overlay.
 */
using Api.My;
using System;
using System.Collections;
using System.Collections.Generic;
using Twity;
using Twity.DataModels.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

/// <summary>
/// スタミナ回復(Twitter投稿)の確認/投稿UI
/// </summary>
public class dmStaminaRecoverTwitterDialog : MonoBehaviour
{
    /// <summary>
    /// アカウント情報表示用テキスト
    /// </summary>
    public TextMeshProUGUI AccountText;
    /// <summary>
    /// ツイート本文入力用テキスト
    /// </summary>
    public TMP_InputField BodyText;
    /// <summary>
    /// 固定文言表示用テキスト
    /// </summary>
    public TextMeshProUGUI FixedText;
    /// <summary>
    /// 投稿ボタン
    /// </summary>
    public Button PostButton;
    /// <summary>
    /// 閉じるボタン
    /// </summary>
    public Button CloseButton;
    /// <summary>
    /// 通信中表示プレハブ
    /// </summary>
    public GameObject ConnectingPrefab;

    /// <summary>
    /// Twitterコンポーネント
    /// </summary>
    private TwitterComponentHandler twitterComponentHandler;
    /// <summary>
    /// 設定ファイル
    /// </summary>
    private dmStaminaRecoverTwitterConfig twitterConfig = null;
    /// <summary>
    /// 画像キャッシュディレクトリ
    /// </summary>
    private const string CachePath = "/twitter/";

    /// <summary>
    /// 投稿時のコールバック
    /// </summary>
    private Action<bool, Tweet> call = null;
    /// <summary>
    /// 通信中ビュー
    /// </summary>
    private GameObject connectingParts = null;
    /// <summary>
    /// アップロードしたメディアデータリスト
    /// </summary>
    private List<UploadMedia> mediaList = new List<UploadMedia>();
    /// <summary>
    /// 投稿レスポンス
    /// </summary>
    private Tweet response = null;
    /// <summary>
    /// 成功したか
    /// </summary>
    private bool success = false;
    /// <summary>
    /// 閉じている途中か
    /// </summary>
    private bool closed = false;

    /// <summary>
    /// 設定ファイルから更新
    /// </summary>
    private void InitializeByTwitterConfig()
    {
        // A missing config, whether from a failed load or none loaded, is replaced by the built-in
        // default so that the path lookups during posting have a config.
        if (twitterConfig == null)
        {
            twitterConfig = dmStaminaRecoverTwitterConfig.CreateDefault();
        }
        // An asset saved with an empty message still shows the default text.
        if (string.IsNullOrEmpty(twitterConfig.FixMessage))
        {
            twitterConfig.FixMessage = dmStaminaRecoverTwitterConfig.DefaultFixMessage;
        }
        FixedText.text = twitterConfig.FixMessage;
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    public void Setup(Action<bool, Tweet> call)
    {
        // Setup only touches the account and body texts. The fixed text is filled once Start has
        // the config.
        this.call = call;
        AccountText.text = accountString;
        BodyText.text = string.Empty;
    }

    /// <summary>
    /// 開始処理
    /// </summary>
    private IEnumerator Start()
    {
        dmSendErrorLog.Get();
        // The fixed text stays empty until the config arrives, so nothing stale shows while
        // loading.
        FixedText.text = string.Empty;
        PostButton.onClick.AddListener(OnClickPost);
        CloseButton.onClick.AddListener(OnClickClose);

        // An existing handler on the object is reused, and one is added only if none is present.
        twitterComponentHandler = GetComponent<TwitterComponentHandler>();
        if (twitterComponentHandler == null)
        {
            twitterComponentHandler = gameObject.AddComponent<TwitterComponentHandler>();
        }

        // Turning interaction off also puts up the connecting overlay for the duration of the
        // config load.
        interactive = false;

        yield return dmBundleManager.Get().LoadAsset<dmStaminaRecoverTwitterConfig>(
            "scene/",
            "stamina_recover_twitter_config", "stamina_recover_twitter_config",
            (cfg, r, m) =>
            {
                // Only a non-null asset replaces the field. A failed load leaves it null for
                // InitializeByTwitterConfig to fill.
                if (cfg != null)
                {
                    twitterConfig = cfg;
                }
            }
        );
        InitializeByTwitterConfig();
        interactive = true;
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    private void Update()
    {
    }

    /// <summary>
    /// 投稿ボタンを押した時
    /// </summary>
    private void OnClickPost()
    {
        // Taps are ignored while the config loads, while a post is running, and once closing has
        // begun.
        if (!interactive) { return; }

        string message = FixedText.text;
        // Example: a 20-character body and a 90-character fixed text join with one newline into
        // 111 characters.
        if (!string.IsNullOrEmpty(BodyText.text)) { message = BodyText.text + "\n" + FixedText.text; }

        // The limit is checked on string Length before normalizeMessage runs. Each built-in
        // replacement there swaps one character for one, so those replacements leave the count
        // unchanged.
        if (message.Length > 140)
        {
            //投稿文字数制限のエラー
            dmConfirmDialog dialog = dmConfirmDialog.Create("投稿メッセージは合計で140文字以下になるようにお願いいたします。", "閉じる", false);
            return;
        }

        // Input stays off for the whole post. The routine's failure and success paths go to Close
        // instead of turning input back on.
        interactive = false;
        StartCoroutine(TwitterPostRoutine(message));
    }

    /// <summary>
    /// 閉じるボタンを押した時
    /// </summary>
    private void OnClickClose()
    {
        if (!interactive) { return; }
        Close();
    }

    /// <summary>
    /// ダイアログを閉じる
    /// </summary>
    public void Close(string failed = null)
    {
        // The flag lets Close run only once, so the callback fires once even if more than one path
        // reaches Close.
        if (closed) { return; }
        closed = true;
        // success and response stay false and null unless StatusesUpdateCallback parsed a tweet
        // first, so a cancel or a failure reports false.
        if (call != null) { call(success, response); }
        // The failure message opens its own dialog, separate from this one, which is about to be
        // destroyed.
        if (!string.IsNullOrEmpty(failed)) { dmConfirmDialog.Create(failed, "閉じる", false); }

        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            // With an Animator present, destruction waits 0.3 seconds so the close animation can
            // play. ExecDestroy is called through Invoke by its name.
            animator.SetTrigger("window_close");
            Invoke("ExecDestroy", 0.3f);
        }
        else
        {
            ExecDestroy();
        }
    }

    /// <summary>
    /// 実際に削除する
    /// </summary>
    private void ExecDestroy()
    {
        // The overlay is parented to the Canvas and not to this object, so it has to be destroyed
        // separately.
        if (connectingParts != null) { Destroy(connectingParts); }
        Destroy(gameObject);
    }

    /// <summary>
    /// 投稿処理コルーチン
    /// </summary>
    private IEnumerator TwitterPostRoutine(string message)
    {
        // Clearing the list first means the count checks below reflect only this attempt.
        mediaList.Clear();

        // 画像ファイルアップロード
        yield return LoadMainVisualFile();
        // LoadFile adds one entry per successful upload and calls Close on failure. A count of 0
        // here, or of 1 after the second load, therefore means the routine must stop.
        if (mediaList.Count == 0) { yield break; /* 失敗 */ }
        yield return LoadFavoriteCardFile();
        if (mediaList.Count == 1) { yield break; /* 失敗 */ }
        string media_ids = string.Empty;
        // Ids are joined with commas, so 111 and 222 become 111,222.
        for (int i = 0; i < mediaList.Count; ++i)
        {
            if (i > 0) { media_ids += ","; }
            media_ids += mediaList[i].media_id.ToString();
        }
        Debug.Log("POST TWITTER MESSAGE START:" + message + "/" + media_ids);

        // ステータス投稿
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["media_ids"] = media_ids;
        // Only the posted status is normalized. The log line above shows the raw message.
        parameters["status"] = normalizeMessage(message);
        yield return Client.Post("statuses/update", parameters, StatusesUpdateCallback);
    }

    /// <summary>
    /// メッセージ内の文字を置き換え
    /// </summary>
    private string normalizeMessage(string message)
    {
        // This built-in table runs first and the config list after it. With the default config,
        // the second pass repeats the same mappings and changes nothing further, while extra
        // entries in an asset add to them.
        var replaceItems = new Dictionary<string, string>{
            {"^", "＾"},
            {" ", "　"},
            {"(", "（"},
            {")", "）"},
            {"`", "‘"},
            {"'", "’"},
            {"!", "！"},
            {"~", "～"},
            {"\"", "”"},
            {"\\", "￥"},
        };
        foreach (var pair in replaceItems)
        {
            message = message.Replace(pair.Key, pair.Value);
        }
        if(twitterConfig != null && twitterConfig.ReplaceItems != null)
        {
            foreach(var item in twitterConfig.ReplaceItems)
            {
                message = message.Replace(item.From, item.Dest);
            }
        }
        return message;
    }

    /// <summary>
    /// メインビジュアル画像の取得&アップロード
    /// </summary>
    private IEnumerator LoadMainVisualFile()
    {
        yield return LoadFile(twitterConfig.MainVisualPath);
    }

    /// <summary>
    /// 最推しキャラのカード画像の取得&アップロード
    /// </summary>
    private IEnumerator LoadFavoriteCardFile()
    {
        // elemno stays 0, which selects AnriPath, when there is no favorite, when the favorite is
        // not among the player's characters, or when its base element number is 0.
        int elemno = 0;
        if (dmPlayer.Instance.favorite > 0)
        {
            dmCharacter chara = null;
            if (dmPlayer.Instance.characters.TryGetValue(dmPlayer.Instance.favorite, out chara))
            {
                elemno = chara.baseElementNo;
            }
        }

        string name = twitterConfig.AnriPath;
        if (elemno > 0)
        {
            dmElementData element = dmElementDataSet.Get().Find(elemno);
            if (element != null)
            {
                // If the element lookup fails, the name stays AnriPath. With the default format
                // and an element id of 5, the name is cd_5_0.png.
                name = string.Format(twitterConfig.FavoritePathFormat, element.id);
            }
        }

        yield return LoadFile(name);
    }

    /// <summary>
    /// 指定したファイルの取得&アップロード
    /// </summary>
    private IEnumerator LoadFile(string name)
    {
        //画像のURLを指定
        string path = Config.Get().networkConfig.siteURL + "/images/twitter/" + name;
        bool loadFromCache = false;
        if (dmParams.CacheFileExists(CachePath + name))
        {
            path = "file://" + dmParams.CachePath + CachePath + name;
            loadFromCache = true;
        }

        Debug.Log("DOWNLOAD TWITTER TEXTURE START:" + dmParams.CachePath + CachePath + name + " => " + path);
        UnityWebRequest www = UnityWebRequestTexture.GetTexture(path);

        //画像をダウンロードするまで少し待機
        yield return www.SendWebRequest();
        // && binds tighter than ||, so the request fails on a network error, on an HTTP error, or
        // on any non-empty error string.
        if (www.isNetworkError || www.isHttpError || www.error != null && www.error != string.Empty)
        {
            dmSendErrorLog.Instance.SendSync("TWITTER TEXTURE DOWNLOAD FAILED[1] " + path + " => CODE:" + www.responseCode.ToString() + ", ERROR:" + ((www.error == null) ? "(null)" : www.error));
            Debug.LogError("TWITTER TEXTURE DOWNLOAD FAILED " + path + " => CODE:" + www.responseCode.ToString() + ", ERROR:" + ((www.error == null) ? "(null)" : www.error));
            www.Dispose();
            Close("画像のダウンロードに失敗しました[1]\n再発する場合はサポートまでご連絡ください。");
            yield break;
        }
        DownloadHandlerTexture handler = (DownloadHandlerTexture)www.downloadHandler;
        // A response can pass the checks above and still carry no bytes. That case is reported as
        // a separate failure, tagged [2].
        if (handler == null || handler.data == null || handler.data.Length == 0)
        {
            dmSendErrorLog.Instance.SendSync("TWITTER TEXTURE DOWNLOAD FAILED[2] " + path + " => CODE:" + www.responseCode.ToString() + ", ERROR:" + ((www.error == null) ? "(null)" : www.error));
            Debug.LogError("TWITTER TEXTURE DOWNLOAD FAILED " + path + " => CODE:" + www.responseCode.ToString() + ", ERROR:" + ((www.error == null) ? "(null)" : www.error));
            www.Dispose();
            Close("画像のダウンロードに失敗しました[2]\n再発する場合はサポートまでご連絡ください。");
            yield break;
        }

        // ファイルとしてローカルに保存
        byte[] data = handler.data;
        // The byte array is kept in data before the request is disposed, and all steps below use
        // only that array.
        www.Dispose();
        www = null;
        // Only network downloads are written to the cache, so a cache hit is not rewritten.
        if (data != null && !loadFromCache)
        {
            Debug.Log("DOWNLOAD TWITTER TEXTURE SAVE:" + dmParams.CachePath + CachePath + name);
            if (!System.IO.Directory.Exists(dmParams.CachePath + CachePath))
            {
                System.IO.Directory.CreateDirectory(dmParams.CachePath + CachePath);
            }
            // A failed write is logged and reported but does not stop the upload, because the
            // bytes are already in memory.
            try
            {
                System.IO.File.WriteAllBytes(dmParams.CachePath + CachePath + name, data);
                Debug.Log("SAVE TWITTER TEXTURE:" + dmParams.CachePath + CachePath + name);
            }
            catch (Exception e)
            {
                dmSendErrorLog.Instance.SendSync("DOWNLOAD TWITTER TEXTURE SAVE:" + dmParams.CachePath + CachePath + name + " => " + e.Message);
                Debug.LogError(e.Message);
            }
        }

        //ファイルのアップロード
        Debug.Log("UPLOAD MEDIA TO TWITTER:" + dmParams.CachePath + CachePath + name);
        // The callback either appends the parsed media record or closes with an error.
        // TwitterPostRoutine detects the error case from the unchanged list count.
        yield return Client.UploadMedia("media/upload", data, (success, response) =>
        {
            Debug.Log("TWITTER UPLOAD MEDIA DONE:" + success + "/" + response);
            if (!success)
            {
                dmSendErrorLog.Instance.SendSync("UPLOAD MEDIA TO TWITTER FAILED: " + name + " => " + response);
                Debug.LogError(response);
                Close("画像の投稿に失敗しました。時間をおいて再度ご投稿願います。再発する場合はサポートまでご連絡ください。");
            }
            else
            {
                UploadMedia media = JsonUtility.FromJson<UploadMedia>(response);
                if (media == null)
                {
                    dmSendErrorLog.Instance.SendSync("PARSE UPLOAD MEDIA TO TWITTER FAILED: " + name + " => " + response);
                    Debug.LogError(response);
                    Close("画像の投稿に失敗しました。時間をおいて再度ご投稿願います。再発する場合はサポートまでご連絡ください。");
                }
                else
                {
                    this.mediaList.Add(media);
                }
            }
        });
        yield break;
    }

    /// <summary>
    /// ステータスアップロードコールバック
    /// </summary>
    private void StatusesUpdateCallback(bool success, string response)
    {
        Debug.Log("POST TWITTER MESSAGE DONE:" + success + "/" + response);
        if (!success)
        {
            dmSendErrorLog.Instance.SendSync("POST TWIT FAILED: " + response);
            Debug.LogError(response);
            Close("投稿に失敗しました。時間を置いて再投稿いただくか、\n投稿できない文字が含まれている可能性がありますので、\nご確認のうえ、再投稿ください。");
            return;
        }

        // Only a parsed tweet counts as success. Its values are stored before Close so the
        // callback receives them.
        Tweet tweet = JsonUtility.FromJson<Tweet>(response);
        if (tweet == null)
        {
            dmSendErrorLog.Instance.SendSync("POST TWIT FAILED: " + response);
            Debug.LogError(response);
            Close("投稿に失敗しました。時間を置いて再投稿いただくか、\n投稿できない文字が含まれている可能性がありますので、\nご確認のうえ、再投稿ください。");
        }
        else
        {
            this.success = true;
            this.response = tweet;
            Close();
        }
    }

    /// <summary>
    /// インタラクティブ設定
    /// </summary>
    private bool interactive
    {
        // Closing counts as non-interactive, so no button handler acts after Close, even during
        // the close animation.
        get { return CloseButton.interactable && !closed; }
        set
        {
            if (value)
            {
                if (connectingParts != null)
                {
                    Destroy(connectingParts);
                }
            }
            else
            {
                // Only one overlay exists at a time. It is instantiated under the object named
                // Canvas.
                if (connectingParts == null)
                {
                    connectingParts = GameObject.Instantiate(
                        ConnectingPrefab,
                        GameObject.Find("Canvas").GetComponent<RectTransform>()
                    );
                    if (connectingParts != null)
                    {
                        connectingParts.SetActive(true);
                    }
                }
            }

            // Both buttons follow the same flag, and the getter reads it back from CloseButton.
            PostButton.interactable = value;
            CloseButton.interactable = value;
        }
    }

    /// <summary>
    /// アカウント名文字列
    /// </summary>
    private string accountString
    {
        get
        {
            string name = TwitterComponentHandler.ScreenName;
            // A null screen name shows a fixed unknown-account message instead of the name.
            if (name == null) { return "アカウント名が不明です"; }
            return "アカウント名：" + name + "で認証中";
        }
    }
}
