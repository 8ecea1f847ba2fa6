/// <summary>
/// Scene setting for the "02200_utageScenario" scene. It carries the quest whose scenario plays,
/// the play mode choosing before, after or album playback, and the setting to load next.
/// </summary>
public class dmScenarioSetting : dmSceneController.ISceneSetting
{
	public enum PlayMode
	{
		QuestBefore,	// クエストの前
		QuestAfter,		// クエストの後
		Album,			// アルバムで再生
	}

	public PlayMode playmode;
	public int questno;
	public dmSceneController.ISceneSetting nextSceneSetting;

	public dmScenarioSetting(PlayMode playmode, int questno, dmSceneController.ISceneSetting nextSceneSetting)
	{
		this.playmode = playmode;
		this.questno = questno;
		this.nextSceneSetting = nextSceneSetting;
	}

	public string sceneName
	{
		get {
			return "02200_utageScenario";
		}
	}
}
