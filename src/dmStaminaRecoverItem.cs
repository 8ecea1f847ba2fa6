/*
 * Renders one selectable row of the stamina recovery list and reports taps on it. Setup stores the
 * API item, a tap callback and the sprite sources. The next Update sees that data is present and
 * builds the row once, choosing the consumable item, paid stone or post layout from the item's
 * genre. Recover amounts come from the item's CalcRecover applied to the player's maximum stamina.
 * A tap hands the row itself back to the callback, so the caller can read data from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Api.My;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// RequireComponent makes Unity add a Button when this component is attached, so the GetComponent
/// call in Start always finds one.
/// </summary>
[RequireComponent(typeof(Button))]
public class dmStaminaRecoverItem : MonoBehaviour {

    /// <summary>
    /// アイテム画像
    /// </summary>
	public Image ItemImage;
    /// <summary>
    /// アイテムフレーム画像
    /// </summary>
	public Image FrameImage;
    /// <summary>
    /// アイテム背景画像
    /// </summary>
    public Image BgImage;
    /// <summary>
    /// アイテム名テキスト
    /// </summary>
    public TextMeshProUGUI NameText;
    /// <summary>
    /// 所持数テキスト
    /// </summary>
    public TextMeshProUGUI NumText;
    /// <summary>
    /// 所持数のタイトル用テキスト
    /// </summary>
    public TextMeshProUGUI HasText;
    /// <summary>
    /// 回復量の説明テキスト
    /// </summary>
    public TextMeshProUGUI ExplainText;
    /// <summary>
    /// 単位文字
    /// </summary>
    public TextMeshProUGUI UnitText;
    /// <summary>
    /// 回復量
    /// </summary>
    public TextMeshProUGUI RecoverText;

    /// <summary>
    /// APIデータ
    /// </summary>
    private Api.My.StaminaRecover.Item data_;
    /// <summary>
    /// 行選択時のコールバック
    /// </summary>
    private Action<dmStaminaRecoverItem> call_;
    /// <summary>
    /// フレーム画像
    /// </summary>
    private dmItemFrameResource frame_;
    /// <summary>
    /// 使用したリソース
    /// </summary>
    private dmStaminaRecoverResources resources_;

    /// <summary>
    /// 初期化を行ったか
    /// </summary>
    private bool initialized_;

    /// <summary>
    /// 回復量
    /// </summary>
    public Api.My.StaminaRecover.Item data
    {
        get { return this.data_; }
    }

    /// <summary>
    /// セットアップ
    /// </summary>
    public void Setup(Api.My.StaminaRecover.Item data, Action<dmStaminaRecoverItem> call, dmItemFrameResource frame, dmStaminaRecoverResources resources)
    {
        this.data_ = data;
        this.call_ = call;
        this.frame_ = frame;
        this.resources_ = resources;
        // Clearing the flag makes the next Update rebuild the row, so a row given new data is
        // redrawn instead of keeping its old texts.
        this.initialized_ = false;
    }

    /// <summary>
    /// 開始処理
    /// </summary>
	private void Start()
	{
        // The listener is added once per object, and calling Setup again does not add another.
        GetComponent<Button>().onClick.AddListener(OnClick);
	}

    /// <summary>
    /// 更新処理
    /// </summary>
	private void Update()
	{
        if (!this.initialized_)
        {
            // Rendering waits for Setup, since Start and Update can run before the caller has
            // supplied data.
            if (data_ != null)
            {
                Initialize();
            }
        }
	}

    /// <summary>
    /// 初期化
    /// </summary>
    private void Initialize()
    {
        // A genre outside these three cases sets nothing and leaves initialized_ false, so Update
        // calls this again every frame.
        switch (data_.genre)
        {
            case Api.My.StaminaRecover.Item.Genre.Item:         InitializeItem(); break;
            case Api.My.StaminaRecover.Item.Genre.PaidStone:    InitializePaidStone(); break;
            case Api.My.StaminaRecover.Item.Genre.Twitter:      InitializeTwitter(); break;
        }
    }

    /// <summary>
    /// アイテムUI用の初期化
    /// </summary>
    private void InitializeItem()
    {
        // Frame and background are picked by rarity from the shared frame resource. The icon
        // sprite itself is set later by LoadItemIcon.
        FrameImage.sprite = frame_.GetItemFrameSprite(data_.spec.rarity);
        BgImage.sprite = frame_.GetItemBgSprite(data_.spec.rarity);
        NameText.text = data_.spec.name;
        NumText.text = data_.number.ToString();
        HasText.gameObject.SetActive(true);
        // Example: with a unit of 1 and a CalcRecover result of 50, the text says one item is
        // consumed to recover +50, with the amount drawn in green rich text.
        ExplainText.text = string.Format("{0}個消費して、<color=#55FF00FF>＋{1}</color>回復します", this.data_.unit, this.data_.CalcRecover(dmPlayer.Instance.stamina.max));
        // The row counts as initialized as soon as the load starts, and the icon appears whenever
        // the bundle load finishes.
        StartCoroutine(LoadItemIcon());
        this.initialized_ = true;
    }

    /// <summary>
    /// 有償魔封石UI用の初期化
    /// </summary>
    private void InitializePaidStone()
    {
        // Paid stone rows use fixed sprites from the resources asset instead of rarity-based
        // frames, so no download is needed.
        ItemImage.sprite = resources_.PaidStoneLogoSprite;
        FrameImage.sprite = resources_.PaidStoneFrameSprite;
        BgImage.sprite = resources_.PaidStoneBgSprite;
        NameText.text = "有償魔封石";
        NumText.text = data_.number.ToString();
        HasText.gameObject.SetActive(true);
        ExplainText.text = string.Format("{0}個消費して、<color=#55FF00FF>＋{1}</color>回復します", this.data_.unit, this.data_.CalcRecover(dmPlayer.Instance.stamina.max));
        this.initialized_ = true;
    }

    /// <summary>
    /// Twitter投稿UI用の初期化
    /// </summary>
    private void InitializeTwitter()
    {
        ItemImage.sprite = resources_.TwitterLogoSprite;
        FrameImage.sprite = resources_.TwitterFrameSprite;
        BgImage.sprite = resources_.TwitterBgSprite;
        NameText.text = "Twitterに投稿(1日1回限定)";
        // The post option has no owned count, so the number is blanked and its label hidden.
        NumText.text = string.Empty;
        HasText.gameObject.SetActive(false);
        ExplainText.text = string.Format("Twitterに投稿して、<color=#55FF00FF>＋{0}</color>回復します", this.data_.CalcRecover(dmPlayer.Instance.stamina.max));
        this.initialized_ = true;
    }

    /// <summary>
    /// アイテムアイコン読み込み
    /// </summary>
    private IEnumerator LoadItemIcon()
    {
        yield return dmBundleManager.Get().LoadImage(data_.spec.prefix, data_.spec.bundle, data_.spec.icon, ItemImage, null);
    }

    /// <summary>
    /// 行クリック
    /// </summary>
    private void OnClick()
    {
        // A row set up with a null callback ignores taps.
        if (this.call_ != null)
        {
            this.call_(this);
        }
    }
}
