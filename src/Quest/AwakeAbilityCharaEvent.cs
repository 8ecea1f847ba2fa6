namespace Quest
{
    /// <summary>
    /// アビリティ効果イベント: raised once per target an ability reached. attacker is null when the
    /// ability has no source unit (floor or trigger abilities).
    /// </summary>
    public delegate void AwakeAbilityCharaEvent(dmQuestChara attacker, dmQuestChara defender, dmAbilityData ability);
}
