namespace Quest
{
    /// <summary>
    /// アビリティ発動時イベント: the unit that set the ability off and the ability.
    /// </summary>
    public delegate void AwakeAbilityEvent(dmQuestChara chara, dmAbilityData ability);
}
