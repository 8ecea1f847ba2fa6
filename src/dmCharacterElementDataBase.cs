/// <summary>
/// キャラクター(エレメント)定義の種別の別名。dmElementData.type と比較するため、
/// 値は dmElementData.ElementType そのものを指す。CHARACTER は魔転・育成の主役であるダイモン。
/// </summary>
public class dmCharacterElementDataBase
{
    public static class Type
    {
        public const dmElementData.ElementType CHARACTER = dmElementData.ElementType.Daemon;
    }
}
