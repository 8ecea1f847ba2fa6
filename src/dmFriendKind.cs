/// <summary>
/// クエストに連れて行く助っ人の種類
/// None: 助っ人なし / Friend: フレンド / Guest: フレンド以外のプレイヤー / Sub: クエストが用意したサブキャラ
/// The names are sent as strings (Api.Quest.Start "friendType"), so they must not be renamed.
/// </summary>
public enum dmFriendKind
{
    None,
    Friend,
    Guest,
    Sub,
}
