/*
 * Shows the player's stamina as numbers, a countdown to the next recovery, and a bar that eases
 * toward current/max, with a second bar for stamina above the maximum. The texts and the target
 * ratio are refreshed from dmPlayer every half second, while the bar moves a little each frame.
 * The recover button opens one recovery dialog at a time, and Update destroys it once it reports
 * done. On resuming from pause, a stamina API call asks the server for fresh values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// スタミナウィンドウView
/// </summary>
public class dmStaminaWindow : MonoBehaviour {

    /// <summary>
    /// 現在のスタミナ値を表示するテキスト
    /// </summary>
    public TextMeshProUGUI NowText;
    /// <summary>
    /// スタミナ最大値を表示するテキスト
    /// </summary>
    public TextMeshProUGUI MaxText;
    /// <summary>
    /// スタミナゲージ画像
    /// </summary>
    public Image GaugeImage;
    /// <summary>
    /// スタミナ超過時のスタミナゲージ画像
    /// </summary>
    public Image OverGaugeImage;
    /// <summary>
    /// スタミナ回復時刻を表示するテキスト
    /// </summary>
    public TextMeshProUGUI RecoverTimeText;

    /// <summary>
    /// スタミナゲージの最大width
    /// </summary>
    public float GaugeMaxWidth = 200.0f;

    /// <summary>
    /// ゲージ変動する速さ
    /// </summary>
    private const float GaugeSpeed = 0.5f;
    /// <summary>
    /// スタミナゲージ画像のRectTransform
    /// </summary>
    private RectTransform GaugeRectTransform;
    /// <summary>
    /// スタミナ超過時のスタミナゲージ画像のRectTransform
    /// </summary>
    private RectTransform OverGaugeRectTransform;
    /// <summary>
    /// 現在のゲージの長さ
    /// </summary>
    private float currentGauge;
    /// <summary>
    /// 最終的なゲージの長さ
    /// </summary>
    private float targetGauge;
    /// <summary>
    /// スタミナ回復の更新時刻
    /// </summary>
    private float recoverUpdateTime;

    /// <summary>
    /// スタミナ回復ダイアログのプレハブ
    /// </summary>
    public dmStaminaRecoverDialog RecoverDialogPrefab;
    /// <summary>
    /// スタミナ回復ダイアログ遷移ボタン
    /// </summary>
    public Button RecoverButton;

    /// <summary>
    /// スタミナ回復UI
    /// </summary>
    private dmStaminaRecoverDialog recoverDialog;

    /// <summary>
    /// 開始処理
    /// </summary>
	private void Start()
	{
        GaugeRectTransform = GaugeImage.GetComponent<RectTransform>();
        OverGaugeRectTransform = OverGaugeImage.GetComponent<RectTransform>();
        RecoverButton.onClick.AddListener(OnClick);

        // Setting the next refresh time to now makes the first Update refresh the texts at once.
        recoverUpdateTime = Time.time;
        dmStamina stamina = dmPlayer.Instance.stamina;
        // The bar starts at its target with no animation; for example, 30 of 60 gives 0.5.
        this.targetGauge = (float)stamina.current / (float)stamina.max;
        this.currentGauge = this.targetGauge;
        this.UpdateGauge(currentGauge);
	}

    /// <summary>
    /// 更新処理
    /// </summary>
	private void Update()
	{
        // UI表示更新
        float now = Time.time;
        // UpdateUI advances the refresh time by a fixed 0.5 seconds from its previous value rather
        // than from now. After a long frame, refreshes therefore run on consecutive frames until
        // the time catches up.
        if (now >= recoverUpdateTime)
        {
            UpdateUI();
        }

        // ゲージ更新
        UpdateGuage();

        // スタミナ回復UI終了時に削除
        if (this.recoverDialog != null)
        {
            if (this.recoverDialog.done)
            {
                // The reference is cleared after destroying the dialog, so the button can open a
                // new one.
                Destroy(this.recoverDialog.gameObject);
                this.recoverDialog = null;
            }
        }
	}

    /// <summary>
    /// アプリケーションポーズ時
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        //復帰時のみ
        if (!pause)
        {
            //サーバと再同期(スタミナ)
            Api.CallApi.Call<Api.My.Stamina>(this, new Api.My.Stamina());
        }
    }

    /// <summary>
    /// 画面表示更新
    /// </summary>
    private void UpdateUI()
    {
        dmStamina stamina = dmPlayer.Instance.stamina;

        // 回復時刻表記
        if (stamina.current >= stamina.max)
        {
            // Full or over-full stamina shows 00:00, and so does a missing recovery time below.
            this.RecoverTimeText.text = "00:00";
        }
        else if (stamina.recover.HasValue)
        {
            // The remaining time is measured against the local DateTime.Now, so it depends on the
            // device clock.
            TimeSpan nokori = stamina.recover.Value - DateTime.Now;
            // 缺損が発生してしまうので、切り上げ処理を行う（切り上げ処理は1秒の加算で実現）
            this.RecoverTimeText.text = TimeFormatter.DigitalMinute(nokori.Add(TimeSpan.FromSeconds(1)));
        }
        else
        {
            this.RecoverTimeText.text = "00:00";
        }

        // 残スタ表記
        this.NowText.text = stamina.current.ToString();
        this.MaxText.text = stamina.max.ToString();

        // 増減のため最終的なゲージの長さを変更
        this.targetGauge = (float)stamina.current / (float)stamina.max;

        // 最終更新時刻
        this.recoverUpdateTime += 0.5f;
    }

    /// <summary>
    /// ゲージ更新
    /// </summary>
    private void UpdateGuage()
    {
        // ゲージが同じなら、変動しない
        if (this.currentGauge == this.targetGauge)
        {
            return;
        }

        // 変動値の算定
        float value = Time.deltaTime * GaugeSpeed;
        // 変動値が現在の値と最終的な値の誤差より大きい場合は、変動値を最終的な値の誤差として扱う
        float dif = Mathf.Abs(this.targetGauge - this.currentGauge);
        // The bar moves 0.5 of its full length per second, so going from 0.2 to 0.8 takes 1.2
        // seconds. The last step snaps exactly to the target, so the equality check above then
        // stops further work.
        if (dif > value)
        {
            if (this.targetGauge > this.currentGauge)
            {
                this.currentGauge += value;
            }
            else
            {
                this.currentGauge -= value;
            }
        }
        else
        {
            this.currentGauge = this.targetGauge;
        }

        // ゲージ更新
        this.UpdateGauge(this.currentGauge);
    }

    /// <summary>
    /// ゲージ更新
    /// </summary>
    private void UpdateGauge(float gauge)
    {
        // Above 1, the main bar is drawn full and the fractional part goes on the over bar: 1.3
        // gives widths of 200 and 60 at the default width of 200.
        if (gauge > 1.0f)
        {
            // 小数点を取得
            float fractionNumber = gauge - Mathf.Floor(gauge);

            // スタミナ超過時のゲージを表示
            this.OverGaugeImage.gameObject.SetActive(true);

            // ゲージの長さを設定
            this.GaugeRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this.GaugeMaxWidth);
            // An exact multiple such as 2.0 gives a fraction of 0, so the over bar is shown with
            // zero width.
            this.OverGaugeRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fractionNumber * this.GaugeMaxWidth);
        }
        else
        {
            // ゲージの長さを設定
            this.GaugeRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, gauge * this.GaugeMaxWidth);

            // スタミナ超過時のゲージは非表示
            this.OverGaugeImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// スタミナUIを開く
    /// </summary>
    private void OnClick()
    {
        // Taps are ignored while a dialog is open.
        if (recoverDialog != null) return;
        GameObject canvas = GameObject.Find("Canvas");
        this.recoverDialog = Instantiate(this.RecoverDialogPrefab, canvas.GetComponent<RectTransform>());
        this.recoverDialog.Setup(false);
    }
}
