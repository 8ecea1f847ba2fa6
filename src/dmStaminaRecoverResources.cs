using UnityEngine;

/// <summary>
/// Sprites for the rows that are not items, which have no bundle icon of their own.
/// </summary>
[System.Serializable]
public class dmStaminaRecoverResources : ScriptableObject
{
    /// <summary>
    /// ツイートロゴ画像
    /// </summary>
    public Sprite TwitterLogoSprite;
    /// <summary>
    /// ツイートフレーム画像
    /// </summary>
    public Sprite TwitterFrameSprite;
    /// <summary>
    /// ツイート背景画像
    /// </summary>
    public Sprite TwitterBgSprite;
    /// <summary>
    /// 有償魔封石ロゴ画像
    /// </summary>
    public Sprite PaidStoneLogoSprite;
    /// <summary>
    /// 有償魔封石フレーム画像
    /// </summary>
    public Sprite PaidStoneFrameSprite;
    /// <summary>
    /// 有償魔封石背景画像
    /// </summary>
    public Sprite PaidStoneBgSprite;
}
