/*
 * Plays one Utage scenario picked from the scene setting, then moves to the next scene. Start
 * loads common bundles, hooks FindAsset for asset loading and turns quest number plus play mode
 * into a scenario label. It then loads that label's bundle and chapters, or uses local data.
 * RunScenario boots the engine once, sets player parameters, jumps to the label and polls until it
 * ends. In album mode, a before-scenario is followed by the after-scenario unless the skip dialog
 * set SkipEnd.
 */
using System.Collections;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utage;

public class dmScenarioController : MonoBehaviour
{
	public AdvEngine AdvEngine;
	public Object AdvScenarioProject;
	public AdvImportScenarios AdvScenarios;
	public GraphicRaycaster CanvasRaycaster;
	public GameObject BackgroundMessageWindow;
	public AdvUguiBacklogManager UguiBacklogManager; //Advで使うUI「履歴」用クラス
	public Button SkipButton;
	public dmScenarioSkipDialog SkipDialogPrefab;
	public dmLoadingParts Loading;
	public dmScenarioProfileDialog ProfileDialogPrefab;
	public bool IsServerScenario = true;

	private dmScenarioSetting setting_;
	private AdvImportScenarios scenariodata;
	/// <summary>
	/// True when album mode started with the before-scenario, so RunScenario runs the
	/// after-scenario next; it is cleared once used.
	/// </summary>
	private bool isAlbumModeAndFirst;
	private bool isBacklogOpen = false; //ログ画面が開かれているかどうか
	private GameObject scenarioPanel = null;
	private InputField scenarioField = null;
	/// <summary>
	/// Guards BootFromExportData so it runs only once, even when RunScenario restarts for the
	/// album's second scenario.
	/// </summary>
	private bool AdvEngineBooted = false;
	/// <summary>
	/// Set by the skip dialog's commit callback. It is logged in ScenarioEnd and stops the album
	/// chaining.
	/// </summary>
	private bool SkipEnd = false;

	private void Awake()
	{
		Debug.Log("dmScenarioController.Awake");
		var se = dmSe.Get();

		Debug.Log("dmBundleManager.Get().ClearAll()");
		// Drops all loaded bundles before this scene loads its own.
		dmBundleManager.Get().ClearAll();

		Debug.Log("DebugPanel Destroy");
		//==> デバッグパネルを直接消す処理を追加 --
		var canvas = GameObject.Find("Canvas");
		// Removes only the first child named "DebugPanel".
		for(int i = 0; i < canvas.transform.childCount; i++)
		{
			if(canvas.transform.GetChild(i).name == "DebugPanel")
			{
				Destroy (canvas.transform.GetChild(i).gameObject);
				break;
			}
		}

		// Overrides any inspector value before Start reads it, so Start takes the bundle path.
		IsServerScenario = true;
	}

	private IEnumerator Start()
	{
		Debug.Log("dmScenarioController.Start");
		Loading.Open();

		dmBGM.Instance.FadeOut(null);

		// 共通モデル
		Debug.Log("Load Common AssetBundle Start");
		yield return dmBundleManager.Get().LoadBundle("model/", "common");

		// 共通エフェクト
		yield return dmBundleManager.Get().LoadBundle("effect/", "common");

		// 共通エフェクト
		yield return dmBundleManager.Get().LoadBundle("scenario/effect/", "common");

		Debug.Log("Load Common AssetBundle Finish");

		CustomLoadManager manager = AssetFileManager.GetCustomLoadManager();
		// FindAsset replaces the loader for textures, sounds and Unity objects that Utage
		// requests.
		manager.OnFindAsset += FindAsset;
		AssetFileManager.InitLoadTypeSetting(AssetFileManagerSettings.LoadType.Server);

		// The `as` cast gives null for any other setting type; the else branch then only closes
		// the loading view.
		setting_ = dmSceneController.Instance.sceneSettting as dmScenarioSetting;
		if(setting_ != null)
		{
			Debug.Log("Start Setting");

			// 展開する対象の持ち主を調べる
			dmQuestData questData = dmQuestDataSet.Instance.FindQuest(setting_.questno);
			if(questData == null)
			{	// クエストがない場合は戻る
				// With no next scene given, the fallback is the title with a Fatal status.
				if(setting_.nextSceneSetting == null)
				{
					setting_.nextSceneSetting = new Title.dmTitleSetting(Api.Status.Fatal);
				}
				dmSceneController.Instance.LoadScene(setting_.nextSceneSetting);
				yield break;
			}

			string scenariolabel = null;
			switch(setting_.playmode)
			{
			case dmScenarioSetting.PlayMode.QuestBefore:
				scenariolabel = questData.beforeScenarioId;
				break;
			case dmScenarioSetting.PlayMode.QuestAfter:
				scenariolabel = questData.afterScenarioId;
				break;
			case dmScenarioSetting.PlayMode.Album:
				// Album plays the before-scenario first when it exists; otherwise it plays only
				// the after-scenario.
				scenariolabel = questData.beforeScenarioId;
				if(scenariolabel != null)
				{
					isAlbumModeAndFirst = true;
				}
				else
				{
					scenariolabel = questData.afterScenarioId;
				}
				break;
			}

			if(scenariolabel == null)
			{	// 展開するシナリオがない場合は戻る
				Debug.Log("Senario Label is NULL");

				if(setting_.nextSceneSetting == null)
				{
					setting_.nextSceneSetting = new Title.dmTitleSetting(Api.Status.Fatal);
				}
				dmSceneController.Instance.LoadScene(setting_.nextSceneSetting);
				yield break;
			}

			if(IsServerScenario)
			{
				// シナリオAssetBundle
				Debug.Log("Load Scenario AssetBundle Start");
				// The bundle name is derived from the label, e.g. a label starting "M05" loads
				// "main0005".
				yield return dmBundleManager.Get().LoadBundle("scenario/", Scenario2Bundle(scenariolabel));
				yield return dmBundleManager.Get().LoadBundle("scenario/", "common");


				// 使用禁止キャラクター
				yield return NoGrayoutCharactersRoutine();


				//Chapterデータ作って登録
				scenariodata = ScriptableObject.CreateInstance<AdvImportScenarios>();
				// The common Boot_chapter is added first, then the label's own chapter from its
				// bundle.
				scenariodata.AddChapter(dmBundleManager.Get().GetAsset<AdvChapterData>("scenario/", "common", "Boot_chapter"));
				scenariodata.AddChapter(dmBundleManager.Get().GetAsset<AdvChapterData>("scenario/", Scenario2Bundle(scenariolabel), Scenario2Asset(scenariolabel)));

				//ログ出力
				foreach(var chapter in scenariodata.Chapters)
				{
					StringBuilder log = new StringBuilder("CHAPTER:");
					log.Append(chapter.ChapterName);
					log.Append("\n");
					foreach(var book in chapter.DataList)
					{
						log.Append("  BOOK:");
						log.Append(book.name);
						log.Append("\n");
					}

					Debug.Log(log);
				}
			}
			else
			{	// ローカルのものを使う
				Debug.Log("Use Scenario Local SenarioData");
				scenariodata = AdvScenarios;
			}
			// Runs as its own coroutine so RunScenario can restart itself for the album's second
			// scenario.
			StartCoroutine(RunScenario(scenariodata, scenariolabel));
		}
		else
		{
			Loading.Close();
		}
	}

	// 立ち絵グレイアウト除外キャラクターデータを制御しているScriptableObjectを読み込んで対象のキャラクターをUtageに伝える
	private IEnumerator NoGrayoutCharactersRoutine()
	{
		dmScenarioNoGrayoutCharacters grayouts = null;
		// The callback stores the loaded asset; a null result leaves the engine's gray-out list
		// unchanged.
		yield return dmBundleManager.Get().LoadAsset<dmScenarioNoGrayoutCharacters>("scenario/", "common", "NoGrayoutCharacters", (dmScenarioNoGrayoutCharacters so, bool r, string m) => {
			grayouts = so;
		});
		if(grayouts != null && grayouts.noGrayoutCharacters != null)
		{
			AdvCharacterGrayOutController gor = AdvEngine.GetComponent<AdvCharacterGrayOutController>();
			if(gor != null)
			{
				gor.NoGrayoutCharacters = grayouts.noGrayoutCharacters;
			}
		}
	}

	// シナリオ名からシナリオバンドル名へ変換
	private string Scenario2Bundle(string scenario)
	{
		// 1文字目で大分類できるので
		switch (scenario[0])
		{
		// The two characters after 'M' give the number. For example, "M05…" gives 5 and then
		// "main0005"; non-digits fall back to "common".
		case 'M':
			string maintxt = scenario.Substring(1, 2);	// 'M'以下の2桁
			int mainno = 0;
			if(int.TryParse(maintxt, out mainno))
			{	// メインストーリー
				return string.Format("main{0:0000}", mainno);
			}
			else
			{	// ミスったので
				return "common";
			}
		case 'D':
			string subtxt = scenario.Substring(1, 4);	// 'D0000'以下の4桁
			int subno = 0;
			if(int.TryParse(subtxt, out subno))
			{	// サイドストーリー
				// The side number is rounded up to groups of ten. For example, 23 gives 2, and 20
				// ≠ 23 makes it 3, so the name is "side0003"; 20 stays 2 and 0 gives "side0000".
				int groupno = subno / 10;
				if(groupno * 10 != subno)
				{
					groupno++;
				}
				return string.Format("side{0:0000}", groupno);
			}
			else
			{	// ミスったので
				return "utagesenarioproject_scenarios";
			}
		case 'S':
			// The part before the first underscore, lowercased. For example, "Story_01" gives
			// "story"; with no underscore the whole name is lowercased.
			int underscoreindex = scenario.IndexOf('_');	// 大文字小文字で分かれているので、全部小文字に
			if(underscoreindex >= 0)
			{
				return scenario.Substring(0, underscoreindex).ToLower();
			}
			else
			{
				return scenario.ToLower();
			}
		// Any other first letter maps to the common bundle.
		default:
			return "common";
		}
	}
	// シナリオ名からシナリオアセット名へ変換
	private string Scenario2Asset(string scenario)
	{
		// 1文字目で大分類できるので
		switch (scenario[0])
		{
		case 'M':
			string maintxt = scenario.Substring(1, 2);	// 'M'以下の2桁
			int mainno = 0;
			if(int.TryParse(maintxt, out mainno))
			{	// メインストーリー
				// Same number as the bundle name but three digits. For example, "M05…" gives
				// "MainStory005_chapter".
				return string.Format("MainStory{0:000}_chapter", mainno);
			}
			else
			{	// ミスったので
				return "utagesenarioproject_scenarios";
			}
		case 'D':
			string subtxt = scenario.Substring(1, 4);	// 'D0000'以下の4桁
			int subno = 0;
			if(int.TryParse(subtxt, out subno))
			{	// サイドストーリー
				// The same rounding-up as Scenario2Bundle. For example, side number 23 gives
				// "SideStory003_chapter", keeping the asset in the same group as its bundle.
				int groupno = subno / 10;
				if(groupno * 10 != subno)
				{
					groupno++;
				}
				return string.Format("SideStory{0:000}_chapter", groupno);
			}
			else
			{	// ミスったので
				return "utagesenarioproject_scenarios";
			}
		case 'S':
			// Unlike the bundle name, case is kept. For example, "Story_01" gives "Story_chapter",
			// and a name with no underscore is returned unchanged.
			int underscoreindex = scenario.IndexOf('_');
			if(underscoreindex >= 0)
			{
				return scenario.Substring(0, underscoreindex) + "_chapter";
			}
			else
			{
				return scenario;
			}
		default:
			return "utagesenarioproject_scenarios";
		}
	}

	// シナリオ制御
	private IEnumerator RunScenario(AdvImportScenarios scenario, string label)
	{
		if(!AdvEngineBooted)
		{
			AdvEngineBooted = true;
			Debug.Log("Utage First Boot, so Call BootFromExportData Start");
			// Export data is booted against the asset URL's "/android/" folder plus the runtime
			// bundle target name.
			AdvEngine.BootFromExportData(scenario, FilePathUtil.Combine(new string[]{
				Config.Get().networkConfig.assetURL + "/android/", AssetBundleHelper.RuntimeAssetBundleTarget().ToString()}));

			Debug.Log("Utage First Boot, so Call BootFromExportData End");
			Debug.Log("AdvEngine.IsLoading Finish");
		}

		//エンジンの初期化を待つ
		while(AdvEngine.IsLoading)
		{
			// Loading closes and parameters are set only after the engine finishes loading.
			yield return null;
		}
		Loading.Close();
		ScenarioStart();

		Debug.Log("AdvEngine.IsLoading Finish");

		//コンフィグのデフォルト値を設定
		AdvEngine.Config.BgmVolume = dmBGM.volume * 0.5f;
		AdvEngine.Config.SeVolume = dmSe.volume * 0.4f;
		AdvEngine.Config.VoiceVolume = dmVoice.volume;

		//utageキャラ名を指定
		foreach(var chara in CharaList())
		{
			SetYouParam(chara);
		}

		AdvEngine.Param.SetParameter("Name", dmPlayer.Instance.name);
		// "Self" copies the SelfMale or SelfFemale parameter; "Gender" is 0 for Male and 1
		// otherwise.
		AdvEngine.Param.SetParameter("Self", dmPlayer.Instance.gender == dmPlayer.Gender.Male ? AdvEngine.Param.GetParameter("SelfMale") : AdvEngine.Param.GetParameter("SelfFemale"));
		AdvEngine.Param.SetParameter("Gender", dmPlayer.Instance.gender == dmPlayer.Gender.Male ? 0 : 1);

		Debug.Log("SetParameter Finish");

		//シナリオ再生開始
		AdvEngine.JumpScenario(label);

		Debug.Log("AdvEngine.JumpScenario Done");

		//シナリオ終了まで待つ
		while(!AdvEngine.IsEndScenario)
		{
			//ログ監視
			if(isBacklogOpen != UguiBacklogManager.IsOpen)
			{	// ログの開閉に変更があったら
				isBacklogOpen = UguiBacklogManager.IsOpen;
				if(isBacklogOpen)
				{
					OnBacklogOpen();
				}
				else
				{
					OnBacklogClose();
				}
			}
			yield return null;
		}
		// ScenarioEnd runs before the album check, so skip analytics are logged for each finished
		// run.
		ScenarioEnd();

		//終了画面を表示
		if(setting_ != null)
		{
			if(isAlbumModeAndFirst && SkipEnd == false)
			{
				isAlbumModeAndFirst = false;
				dmQuestData questData = dmQuestDataSet.Instance.FindQuest(setting_.questno);
				// The second run reuses scenariodata without rebooting, since AdvEngineBooted is
				// already set; isAlbumModeAndFirst is now false, so that run ends in the scene
				// change below.
				if(questData.afterScenarioId != null)
				{
					StartCoroutine(RunScenario(scenariodata, questData.afterScenarioId));
					yield break;
				}
			}
			dmSceneController.ISceneSetting next = setting_.nextSceneSetting;
			if(next == null)
			{
				// With no next setting, it returns to the previous scene.
				next = dmSceneController.Instance.PreviousSceneSetting();
			}
			dmSceneController.Instance.LoadScene(next);
		}
	}

	//シナリオ開始時の処理
	private void ScenarioStart()
	{
		if(null == setting_)
		{	// 設定がなければ何もしない
			return;
		}

		// クエスト確認
		dmQuestData quest = dmQuestDataSet.Instance.FindQuest(setting_.questno);
		if(quest == null)
		{
			return;
		}

		// Logs a read event with the played scenario id; album playback logs nothing.
		switch(setting_.playmode)
		{
		case dmScenarioSetting.PlayMode.QuestBefore:
			Firebase.Analytics.FirebaseAnalytics.LogEvent("scenario_read", "id", quest.beforeScenarioId);
			break;
		case dmScenarioSetting.PlayMode.QuestAfter:
			Firebase.Analytics.FirebaseAnalytics.LogEvent("scenario_read", "id", quest.afterScenarioId);
			break;
		case dmScenarioSetting.PlayMode.Album:
			break;
		}
	}

	//シナリオ終了時の処理
	private void ScenarioEnd()
	{
		if(null == setting_)
		{	// 設定がなければ何もしない
			return;
		}

		// クエスト確認
		dmQuestData quest = dmQuestDataSet.Instance.FindQuest(setting_.questno);
		if(quest == null)
		{
			return;
		}

		// The skip event is logged only when the skip dialog was confirmed.
		if(SkipEnd)
		{
			switch(setting_.playmode)
			{
			case dmScenarioSetting.PlayMode.QuestBefore:
				Firebase.Analytics.FirebaseAnalytics.LogEvent("scenario_skip", "id", quest.beforeScenarioId);
				break;
			case dmScenarioSetting.PlayMode.QuestAfter:
				Firebase.Analytics.FirebaseAnalytics.LogEvent("scenario_skip", "id", quest.afterScenarioId);
				break;
			case dmScenarioSetting.PlayMode.Album:
				break;
			}
		}
	}

	//キャラクター名のイテレータ取得
	private IEnumerable<string> CharaList()
	{
		foreach(var item in AdvEngine.DataManager.SettingDataManager.CharacterSetting.List)
		{
			yield return item.Name;
		}
	}

	//二人称設定
	private void SetYouParam(string chara)
	{
		// Copies "ParamTbl[<name>].YouMale", or "YouFemale" for a female player, into
		// "ParamTbl[<name>].You". Characters without the parameter are skipped.
		var prefix = "ParamTbl[" + chara + "].";
		object param = null;
		if(AdvEngine.Param.TryGetParameter(prefix + (dmPlayer.Instance.gender != dmPlayer.Gender.Female ? "YouMale" : "YouFemale"), out param))
		{
			AdvEngine.Param.TrySetParameter(prefix + "You", param);
		}
	}

	//選択肢開始時
	public void OnSelectionStart()
	{
	}
	//選択肢終了時
	public void OnSelectionFinish()
	{
	}
	//スキップボタンがクリックされた時
	public void OnClickSkip()
	{
		// OnCommitSkipEnd runs after the dialog ends the scenario, which lets the RunScenario loop
		// exit.
		dmScenarioSkipDialog.Create(SkipDialogPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>(), AdvEngine, OnCommitSkipEnd);
	}
	//スキップで全部終了する
	private void OnCommitSkipEnd()
	{
		SkipEnd = true;
	}
	// ログの画面が開いたら
	public void OnBacklogOpen()
	{
		// スキップボタン隠す
		SkipButton.gameObject.SetActive(false);
	}
	//ログが閉じられた時
	public void OnBacklogClose()
	{
		// スキップボタン表示
		SkipButton.gameObject.SetActive(true);
	}


	///
	///プロフィール入力ダイアログを表示するコマンド
	///
	public void ProfileDialog(AdvCommandSendMessageByName command)
	{
		StartCoroutine(ProfileDialogRoutine(command));
	}
	private IEnumerator ProfileDialogRoutine(AdvCommandSendMessageByName command)
	{
		// IsWait holds the Utage command until the dialog flow below finishes.
		command.IsWait = true;
		bool run = true;
		// The dialog reopens until PlayerUpdate returns Ok, so a rejected name asks again.
		while(run == true)
		{
			var canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();
			var dialog = Instantiate(ProfileDialogPrefab, canvas);
			while(dialog.running == true)
			{
				yield return null;
			}

			string username = dialog.name;
			dmPlayer.Gender gender = dialog.gender;

			dialog.Close();

			Loading.Open();

			// Close only defers destruction, so the dialog's values are still readable here.
			var api = new Api.My.PlayerUpdate(dialog.username, dialog.gender, dmPlayer.Instance.favorite, dmPlayer.Instance.daemonForFriend);
			yield return Api.CallApi.Call(api);
			if(api.result != (int)Api.Status.Ok)
			{	// 重複とか不適切
				dmConfirmDialog.Create("登録できないワードが含まれていました。別の魔王名でご登録ください。", "閉じる", false, true);
			}
			else
			{
				run = false;
			}

			Loading.Close();
		}

		//utageキャラ名を指定
		foreach(var chara in CharaList())
		{
			SetYouParam(chara);
		}

		AdvEngine.Param.SetParameter("Name", dmPlayer.Instance.name);
		AdvEngine.Param.SetParameter("Self", dmPlayer.Instance.gender == dmPlayer.Gender.Male ? AdvEngine.Param.GetParameter("SelfMale") : AdvEngine.Param.GetParameter("SelfFemale"));
		AdvEngine.Param.SetParameter("Gender", dmPlayer.Instance.gender == dmPlayer.Gender.Male ? 0 : 1);

		command.IsWait = false;
	}

	private void FindAsset(AssetFileManager mangager, AssetFileInfo fileInfo, IAssetFileSettingData settingData, ref AssetFileBase asset)
	{
		switch (fileInfo.FileType)
		{
		case AssetFileType.Texture:
		case AssetFileType.Sound:
		case AssetFileType.UnityObject:
			// The last argument is true for textures and sounds and false for Unity objects. Other
			// file types leave asset untouched.
			asset = new dmLoadScenarioAsset(mangager, fileInfo, settingData, !(fileInfo.FileType == AssetFileType.UnityObject));
			break;
		}
	}
}
