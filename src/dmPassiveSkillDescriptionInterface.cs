/// <summary>
/// パッシブスキル欄に並べられるものの説明（キャラのパッシブスキル、イベントのボーナスなど）。
/// level が 0 以下ならレベル表示なし。
/// </summary>
public interface dmPassiveSkillDescriptionInterface
{
	string name { get; }
	string ruby { get; }
	int level { get; }
	string formattedExplainText { get; }
}
