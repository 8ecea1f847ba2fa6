/// <summary>
/// 定数
/// </summary>
public class dmConstants
{
    /// <summary>
    /// 報酬(dmRewardData.genre)の種類。ET_CONTENTS はエレメント(キャラクター)そのものの報酬で、
    /// 絵柄をカードの大きさのまま表示する。
    /// </summary>
    public static class ItemKind
    {
        public const dmRewardData.Genre ET_CONTENTS = dmRewardData.Genre.Chara;
    }
}
