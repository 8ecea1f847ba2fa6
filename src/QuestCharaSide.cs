/// <summary>
/// The side numbers of a battle unit (dmQuestChara.side): 0 for obstacles and other neutral
/// objects, then the values of dmQuestChara.FRIEND_SIDE and ENEMY_SIDE.
/// </summary>
public enum QuestCharaSide
{
    None = 0,
    Friend = Quest.dmQuestChara.FRIEND_SIDE,
    Enemy = Quest.dmQuestChara.ENEMY_SIDE,
}
