/*
 * Defines the data for one tutorial page and its cursor, and a singleton that drives the tutorial
 * flow. The manager maps the player's tutorial stage to the scene setting to load next, and
 * TutorialEnd reports progress to the server. It keeps a per-scene set of tutorial-window names in
 * a file through dmCrypt. Load downloads the three tutorial quest scripts, parses them and saves
 * each one under a path that Find reads back when a tutorial quest scene is built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Tutorial
{
	[System.Serializable]
	public class dmTutorialData
	{
		public Sprite screenShot;
		public Sprite mask;
		public Cursor cursor;
		[Multiline]
		public string message;
	}
	[System.Serializable]
	public class Cursor
	{
		public float x;
		public float y;
		public CursorRotate rotate;
		public bool enable;
	}

	public class dmTutorialManager
	{
		private static dmTutorialManager instance_;
		public static dmTutorialManager Instance{get{return Get();}}
		/// <summary>
		/// Created on first access and then reused for the rest of the run.
		/// </summary>
		public static dmTutorialManager Get()
		{
			if(instance_==null)
			{
				instance_=new dmTutorialManager();
			}
			return instance_;
		}
		public const string TutorialQuest0="M0100_Tutrial";
		public const string TutorialQuest1="M0101";
		public const string TutorialQuest2="M0102";
		public const int TutorialSummon=1;
		/// <summary>
		/// If the stage is already TutorialEnd, the player is updated locally and call gets null
		/// without any server request. Otherwise the server is told the stage: when it reports the
		/// tutorial finished, call gets null, and otherwise call gets the setting for the stage it
		/// returns. call runs inside the API callback, before the refreshes below.
		/// </summary>
		public System.Collections.IEnumerator TutorialEnd(dmPlayer.Tutorial tutorial,Action<dmSceneController.ISceneSetting> call)
		{
			if(tutorial==dmPlayer.Tutorial.TutorialEnd)
			{
				dmPlayer.Instance.tutorial=dmPlayer.Tutorial.TutorialEnd;
				call(null);
				yield break;
			}
			yield return Api.CallApi.Call(new Api.My.TutorialUpdate(tutorial),((api,status)=>{
				if(api.tutorialEnd)
				{
					call(null);
					return;
				}
				call(GetTutorialSceneSetting(api.tutorial));
			}));
			// For the Quest0 and Quest1 stages, characters, items, master skills and points are
			// fetched again, one after another.
			if(tutorial==dmPlayer.Tutorial.TutorialQuest0 || tutorial==dmPlayer.Tutorial.TutorialQuest1)
			{
				yield return Api.CallApi.Call(new Api.My.Characters(),null);
				yield return Api.CallApi.Call(new Api.My.Items(),null);
				yield return Api.CallApi.Call(new Api.My.MasterSkills(),null);
				yield return Api.CallApi.Call(new Api.My.Point(),null);
			}
		}
		public dmSceneController.ISceneSetting GetTutorialSceneSetting(dmPlayer.Tutorial tutorial)
		{
			// TutorialStart and TutorialQuest0 both load quest TutorialQuest0, but Find returns
			// null for TutorialStart, so that quest starts without a tutorial script. Any stage
			// not listed gives null.
			switch(tutorial)
			{
			case dmPlayer.Tutorial.TutorialStart:
			case dmPlayer.Tutorial.TutorialQuest0:
				return GetTutorialSceneSetting(tutorial,TutorialQuest0);
			case dmPlayer.Tutorial.TutorialQuest1:
				return GetTutorialSceneSetting(tutorial,TutorialQuest1);
			case dmPlayer.Tutorial.TutorialSummon:
				return GetTutorialSummonSceneSetting();
			case dmPlayer.Tutorial.TutorialMenu:
				return new Menu.dmMainMenuSetting();
			case dmPlayer.Tutorial.TutorialQuest2:
				return GetTutorialSceneSetting(tutorial,TutorialQuest2);
			default:
				return null;
			}
		}
		/// <summary>
		/// Returns true only when the scene name is not in the saved set, so adding a name through
		/// SetForceDisplayTutorialWindow with value true makes this return false. A null name means
		/// the current scene.
		/// </summary>
		public bool isForceDisplayTutorialWindow(string sceneName=null)
		{
            if(sceneName==null) {
                sceneName = dmSceneController.Instance.sceneName;
            }
			HashSet<string> data=LoadSettingForceDisplayTutorialWindow();
			return !data.Contains(sceneName);
		}
		/// <summary>
		/// Loads the set, adds or removes the name, then saves it; the result is whether the save
		/// succeeded.
		/// </summary>
		public bool SetForceDisplayTutorialWindow(string sceneName=null,bool value=true)
		{
            if(sceneName==null) {
                sceneName = dmSceneController.Instance.sceneName;
            }
			HashSet<string> data=LoadSettingForceDisplayTutorialWindow();
			if(value)
			{
				data.Add(sceneName);
			}
			else
			{
				data.Remove(sceneName);
			}
			return SaveSettingForceDisplayTutorialWindow(data);
		}
		/// <summary>
		/// Logs the names, serializes the set with JsonTool.Writer and writes it through dmCrypt;
		/// any exception is logged and gives false.
		/// </summary>
		private bool SaveSettingForceDisplayTutorialWindow(HashSet<string> data)
		{
            try {
                string text = "TutorialDisplay:";
                foreach(string v in data) {
                    text = text + v + ",";
                }
                UnityEngine.Debug.Log(text);
                                                 
                var writer = new JsonTool.Writer();
                writer.Write(data);
			    return dmCrypt.WriteToFile(SettingForceDisplayTutorialWindowPath,writer.ToString());
            }
            catch(System.Exception e) {
                UnityEngine.Debug.LogError(e.Message);
            }
            return false;
		}
		/// <summary>
		/// A file that cannot be loaded, or any exception while parsing, gives an empty set, so
		/// every scene then counts as forced.
		/// </summary>
		private HashSet<string> LoadSettingForceDisplayTutorialWindow()
		{
            try {
                string data;
                if(!dmCrypt.LoadFromFile(SettingForceDisplayTutorialWindowPath,out data)) {
				    return new HashSet<string>();
                }
			    HashSet<string> result=new HashSet<string>();
			    JsonTool.ParseList(new JSONObject(data),ref result);
			    return result;
            }
            catch(System.Exception) {}
		    return new HashSet<string>();
		}
		private string SettingForceDisplayTutorialWindowPath{get{return "/tutorial_windows.json";}}
		/// <summary>
		/// Uses summon data 1 and its first button; returns null when the data or its buttons are
		/// missing.
		/// </summary>
		private dmSceneController.ISceneSetting GetTutorialSummonSceneSetting()
		{
			dmSummonData data=dmSummonDataSet.Instance.Find(TutorialSummon);
			if(data==null) return null;
			if(data.buttons==null || data.buttons.Count==0)
			{
				return null;
			}
			else
			{
				return new Summon.dmSummonAnimSetting(data,data.buttons[0],null,new Dictionary<string,int>());
			}
		}
		/// <summary>
		/// Returns null when the quest is not found. The quest setting uses the quest's first
		/// degree. When the quest has a before-scenario, the setting is wrapped so that scenario
		/// plays first and then passes control to the quest setting.
		/// </summary>
		private dmSceneController.ISceneSetting GetTutorialSceneSetting(dmPlayer.Tutorial tutorialno,string questid)
		{
			dmSceneController.ISceneSetting result;
			dmQuestData quest=dmQuestDataSet.Instance.FindQuest(questid);
			dmQuestTutorialData tutorial=this.Find(tutorialno,questid);
			if(quest==null) return null;
			result=new Quest.dmQuestSetting(quest,quest.degrees[0],null,0,true,tutorial);
			if(!string.IsNullOrEmpty(quest.beforeScenarioId))
			{
				result=new dmScenarioSetting(dmScenarioSetting.PlayMode.QuestBefore,quest.no,result);
			}
			return result;
		}
		/// <summary>
		/// Returns a script only when stage and quest id match, e.g. TutorialQuest1 with
		/// TutorialQuest0's id gives null.
		/// </summary>
		public dmQuestTutorialData Find(dmPlayer.Tutorial tutorial,string questid)
		{
			switch(tutorial)
			{
			case dmPlayer.Tutorial.TutorialQuest0:
				if(questid!=TutorialQuest0) return null;
				return Find("tutorialquest0");
			case dmPlayer.Tutorial.TutorialQuest1:
				if(questid!=TutorialQuest1) return null;
				return Find("tutorialquest1");
			case dmPlayer.Tutorial.TutorialQuest2:
				if(questid!=TutorialQuest2) return null;
				return Find("tutorialquest2");
			}
			return null;
		}
		private dmQuestTutorialData Find(string name)
		{
			// Reads the file LoadQuestScript wrote under the same name, without the .json suffix.
			return dmQuestTutorialData.LoadFromFile("/"+name);
		}

		/// <summary>
		/// Fetches tutorialquest0, tutorialquest1 and tutorialquest2 in order, waiting for each
		/// before the next.
		/// </summary>
		public System.Collections.IEnumerator Load()
		{
			for(int i=0;i<3;++i)
			{
				Debug.Log("LoadTutorial ["+i+"] at "+Time.realtimeSinceStartup);
				yield return LoadQuestScript("tutorialquest"+i);
			}
		}

		IEnumerator LoadQuestScript(string name)
        {
            dmLoadSpecNoSaveCache loader=new dmLoadSpecNoSaveCache("/"+name+".json");
            yield return loader.Load();
            // Nothing is parsed or saved when the download failed or the loader reports using its
            // cache.
            if(!loader.success || loader.usecache) {
				yield break;
			}
			dmQuestTutorialData tutorial=ScriptableObject.CreateInstance<dmQuestTutorialData>();
			// The script is written only after a successful parse.
			if(tutorial.Parse(new JSONObject(loader.data),name))
			{
				tutorial.WriteToFile("/"+name);
			}
        }
	}
}
