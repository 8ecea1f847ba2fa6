/// <summary>
/// キャラクターの種別の別名。dmQuestChara.spec.type (dmElementData.ElementType) と比較するため、
/// 値は dmElementData.ElementType そのものを指す。
/// </summary>
public static class CharacterType
{
    public const dmElementData.ElementType Enemy = dmElementData.ElementType.Enemy;
}
