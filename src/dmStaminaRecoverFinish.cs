using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Api.My;

/// <summary>
/// スタミナ回復状況の確認UI
/// </summary>
public class dmStaminaRecoverFinish : MonoBehaviour
{
    /// <summary>
    /// 現在のスタミナ値を表示するテキスト
    /// </summary>
    public TextMeshProUGUI NowText;
    /// <summary>
    /// スタミナ最大値を表示するテキスト
    /// </summary>
    public TextMeshProUGUI MaxText;
    /// <summary>
    /// スタミナ回復量を表示するテキスト
    /// </summary>
    public TextMeshProUGUI RecoverText;
    /// <summary>
    /// 閉じるボタン
    /// </summary>
    public Button CloseButton;

    /// <summary>
    /// 回復結果のAPIデータ
    /// </summary>
    private dmStamina stamina;

    /// <summary>
    /// 回復前のAPIデータ
    /// </summary>
    private dmStamina beforeStamina;

    /// <summary>
    /// 初期化を行ったか
    /// </summary>
    private bool initialized_ = false;

    /// <summary>
    /// UIの表示が完了したか
    /// </summary>
    private bool done_ = false;

    /// <summary>
    /// セットアップ
    /// </summary>
    public void Setup(Api.My.StaminaRecover.Exec api)
    {
        // Setup can be called again on a live instance; clearing both flags makes Update redraw
        // from the new data and makes done read false until the next close.
        stamina = api.stamina;
        beforeStamina = api.beforeStamina;
        initialized_ = false;
        done_ = false;
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    public void Setup(Api.My.UseItem api)
    {
        // Same reset as the other overload, so either API result can drive this view.
        stamina = api.stamina;
        beforeStamina = api.beforeStamina;
        initialized_ = false;
        done_ = false;
    }

    /// <summary>
    /// 開始処理
    /// </summary>
	private void Start()
	{
        CloseButton.onClick.AddListener(OnClick);
	}

    /// <summary>
    /// 更新処理
    /// </summary>
	private void Update()
	{
        // Fields are written in Update rather than in Setup, so Setup may run before or after
        // Start; nothing is drawn until both results are present.
        if (!initialized_)
        {
            if (stamina != null && beforeStamina != null)
            {
                Initialize();
            }
        }
	}

    /// <summary>
    /// 初期化処理
    /// </summary>
    private void Initialize() 
    {
        NowText.text = stamina.current.ToString();
        MaxText.text = "/" + stamina.max.ToString();
        // The shown gain is the difference between after and before, e.g. 45 after and 20 before
        // shows 25.
        RecoverText.text = (stamina.current - beforeStamina.current).ToString();
        initialized_ = true;
    }

    /// <summary>
    /// クリック
    /// </summary>
    private void OnClick()
    {
        done_ = true;
    }

    /// <summary>
    /// 表示が完了したか
    /// </summary>
    public bool done
    {
        get
        {
            return this.done_;
        }
    }
}
