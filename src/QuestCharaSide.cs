/// <summary>
/// The side numbers of a battle unit (dmQuestChara.side): the values of dmQuestChara.FRIEND_SIDE
/// and ENEMY_SIDE.
/// </summary>
public enum QuestCharaSide
{
    Friend = Quest.dmQuestChara.FRIEND_SIDE,
    Enemy = Quest.dmQuestChara.ENEMY_SIDE,
}
