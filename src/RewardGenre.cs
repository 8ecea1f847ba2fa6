/// <summary>
/// 報酬ジャンルの別名。dmRewardData.genre と比較するため、値は dmRewardData.Genre そのものを指す。
/// </summary>
public static class RewardGenre
{
    public const dmRewardData.Genre Item = dmRewardData.Genre.Item;
}
