namespace Quest
{
    /// <summary>
    /// AIごとの移動可否フィルター: true when the unit may step to pos.
    /// </summary>
    public delegate bool CanMove(dmQuestChara my, dmChipPos pos);
}
