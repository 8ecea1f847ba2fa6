/*
 * Holds the settings for the stamina-recovery post: the file names of the two images to attach, a
 * format for the favorite-character card name, a fixed message, and an ordered list of text
 * replacements applied to the message. CreateDefault builds an unsaved in-memory instance with the
 * same defaults, for use when no asset is available.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class dmStaminaRecoverTwitterConfig : ScriptableObject {
    /// <summary>
    /// メインビジュアル画像ファイルパス
    /// </summary>
    public string MainVisualPath;
    /// <summary>
    /// あんり画像ファイルパス
    /// </summary>
    public string AnriPath;
    /// <summary>
    /// 最推し画像ファイルパスフォーマット
    /// </summary>
    public string FavoritePathFormat;
    /// <summary>
    /// 固定文言
    /// </summary>
    [Multiline]
    public string FixMessage;
    /// <summary>
    /// メッセージ置換リスト
    /// </summary>
    public List<ReplaceItem> ReplaceItems = new List<ReplaceItem>();
    /// <summary>
    /// メッセージ置換データ
    /// </summary>
    [System.Serializable]
    public struct ReplaceItem
    {
        /// <summary>
        /// 対象文字列
        /// </summary>
        public string From;
        /// <summary>
        /// 置換後文字列
        /// </summary>
        public string Dest;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ReplaceItem(string from, string dest)
        {
            From = from;
            Dest = dest;
        }
    }

    /// <summary>
    /// デフォルト設定を作成
    /// </summary>
    public static dmStaminaRecoverTwitterConfig CreateDefault()
    {
        // CreateInstance is the way to construct a ScriptableObject, since Unity does not support
        // creating one with new.
        dmStaminaRecoverTwitterConfig config = CreateInstance<dmStaminaRecoverTwitterConfig>();
        config.MainVisualPath = "mv.png";
        config.AnriPath = "cd_D0000_Anri_0_0.png";
        // The {0} slot receives an element id, so an id of 12 yields cd_12_0.png.
        config.FavoritePathFormat = "cd_{0}_0.png";
        config.FixMessage = DefaultFixMessage;
        // Each listed ASCII symbol and the half-width space map to a full-width look-alike. No
        // entry's output contains another entry's input, so the order of these entries does not
        // change the result.
        config.ReplaceItems.Add(new ReplaceItem("^", "＾"));
        config.ReplaceItems.Add(new ReplaceItem(" ", "　"));
        config.ReplaceItems.Add(new ReplaceItem("(", "（"));
        config.ReplaceItems.Add(new ReplaceItem(")", "）"));
        config.ReplaceItems.Add(new ReplaceItem("`", "‘"));
        config.ReplaceItems.Add(new ReplaceItem("'", "’"));
        config.ReplaceItems.Add(new ReplaceItem("!", "！"));
        config.ReplaceItems.Add(new ReplaceItem("~", "～"));
        config.ReplaceItems.Add(new ReplaceItem("\"", "”"));
        config.ReplaceItems.Add(new ReplaceItem("\\", "￥"));
        return config;
    }

    /// <summary>
    /// デフォルト固定文言
    /// </summary>
    public static string DefaultFixMessage { get { return "今やってるアプリはこれ！\n異世界転生×ダンジョンディフェンス！「ダンまつま！」\nこんな感じのゲームだよ！→http://www.gamesite.example/"; } }
}
