namespace Quest
{
    /// <summary>
    /// 攻撃時イベント: a unit's attack handlers receive the attacker and the attack data it uses.
    /// </summary>
    public delegate void AttackEvent(dmQuestChara attacker, dmAttackData attackData);
}
