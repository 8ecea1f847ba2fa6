/*
 * Quest tutorial configuration stored as a ScriptableObject, made of a step list, a deck and a set
 * of flags. LoadFromFile decrypts a file through dmCrypt, and LoadFromJson builds a new instance
 * and fills it via Parse. WriteToFile runs the reverse path, Write then dmCrypt.WriteToFile. Parse
 * sets most fields to a fixed value when their key is absent, so a parsed instance does not keep
 * the field initializers below. Dump builds an indented text summary, delegating to the deck and
 * to each step.
 */
using System.IO;
using System.Text;
using UnityEngine;

namespace Tutorial
{
	/// <summary>
	/// クエスト進行チュートリアルのデータ
	/// </summary>
	[System.Serializable]
    public class dmQuestTutorialData : ScriptableObject, JsonTool.IJsonConvetable
    {

        /// <summary>
        /// チュートリアルの各ステップ
        /// </summary>
        public dmQuestTutorialStepData[] steps;

        /// <summary>
        /// 開始時のマナ
        /// </summary>
		public int initMana;

        /// <summary>
        /// 準備中に時間を表示するか
        /// </summary>
		public bool displayTimeAtReady;

        /// <summary>
        /// プレイ中に時間を表示するか
        /// </summary>
		public bool displayTimeAtPlay;

        /// <summary>
        /// 準備前の状態から開始するか
        /// </summary>
		public bool startOnPreReady = false;

        /// <summary>
        /// 準備終了を制御するか
        /// </summary>
		public bool controlReadyEnd = true;

        /// <summary>
        /// リアルタイム進化ができるか
        /// </summary>
		public bool canRealtimeEvolve = false;

        /// <summary>
        /// アクティブスキルが使えるか
        /// </summary>
		public bool canActiveSkill = true;

        /// <summary>
        /// リザルト状態があるか
        /// </summary>
		public bool hasResultState = false;

        /// <summary>
        /// 初期表示するパネル
        /// </summary> 
		public Panel initializePanel = Panel.Daemon;

        /// <summary>
        /// コンティニューできるか
        /// </summary>
		public bool canContinue = false;

        /// <summary>
        /// 吾輩とサークルを不死にするか
        /// </summary>
		public bool immortalDaemonAndCircle = false;

        /// <summary>
        /// クエストで使用するデッキ
        /// </summary>
        public dmQuestTutorialDeckData deck = new dmQuestTutorialDeckData();

		/// <summary>
		/// The initializer gives true, but Parse sets this to false when the key is missing.
		/// </summary>
		public bool connectApiServer = true;

		/// <summary>
		/// デッキが設定されているかどうかを返します
		/// </summary>
		public bool deckEnable
		{
			// True only when a deck exists and at least one of its four arrays has an entry; a
			// deck with every array null or empty counts as unset.
			get
			{
				return (deck != null && ((deck.daemon != null && deck.daemon.Length > 0)
					|| (deck.monster != null && deck.monster.Length > 0)
					|| (deck.gimmick != null && deck.gimmick.Length > 0)
					|| (deck.masterskill != null && deck.masterskill.Length > 0)));
			}
		}

		/// <summary>
		/// Returns the Unity object name, which is also the first line of Dump.
		/// </summary>
		public override string ToString()
		{
			return name;
		}

		public string Dump()
		{
			StringBuilder sb = new StringBuilder();
			Dump(sb);
			return sb.ToString();
		}

		/// <summary>
		/// JSON文字列からクエスト進行チュートリアルを作成する
		/// </summary>
		public static dmQuestTutorialData LoadFromJson(string jsonstring, string name)
		{
			JSONObject json = new JSONObject(jsonstring);

			// A ScriptableObject must be created through CreateInstance rather than new.
			dmQuestTutorialData data = CreateInstance<dmQuestTutorialData>();
			if (!data.Parse(json, name))
			{
				// On a failed parse the created instance is dropped and the caller gets null.
				return null;
			}
			return data;
		}

		/// <summary>
		/// ファイルからクエスト進行チュートリアルを作成する
		/// </summary>
		/// <param name="path">Json管理のファイル位置</param>
		public static dmQuestTutorialData LoadFromFile(string path)
		{
			string jsonstring;
			// 復号できなかった場合はnullを返す
			if (!dmCrypt.LoadFromFile(path, out jsonstring))
			{
				return null;
			}

			// The file name without extension is the key Parse looks up inside the JSON. Example:
			// ".../quest01.json" selects the "quest01" field if present.
			return LoadFromJson(jsonstring, Path.GetFileNameWithoutExtension(path));
		}

		/// <summary>json情報を書き込むためのメソッド</summary>
		public bool WriteToFile(string path)
		{
			JsonTool.Writer writer = new JsonTool.Writer();

			Write(writer);

			string json_string = writer.ToString();
			// The return value is dmCrypt's success flag; the JSON is built in full before
			// anything is written.
			return dmCrypt.WriteToFile(path, json_string);
		}

		/// <summary>
		/// A null tab is treated as empty. The deck and the flags are indented two spaces under the
		/// name, and steps are dumped at that same indent with their index.
		/// </summary>
		public void Dump(StringBuilder sb, string tab = "")
		{
			if (tab == null)
			{
				tab = string.Empty;
			}

			sb.Append(tab);
			sb.Append(name);
			sb.Append("\n");
			if (deck != null)
			{
				deck.Dump(sb, tab + "  ");
			}

			sb.Append(tab);
			sb.Append("  initMana:");
			sb.Append(initMana);
			sb.Append("\n");

			sb.Append(tab);
			sb.Append("  startOnPreReady:");
			sb.Append(startOnPreReady);
			sb.Append("\n");

			sb.Append(tab);
			sb.Append("  canRealtimeEvolve:");
			sb.Append(canRealtimeEvolve);
			sb.Append("\n");

			sb.Append(tab);
			sb.Append("  canActiveSkill:");
			sb.Append(canActiveSkill);
			sb.Append("\n");

			sb.Append(tab);
			sb.Append("  hasResultState:");
			sb.Append(hasResultState);
			sb.Append("\n");

			sb.Append(tab);
			sb.Append("  initializePanel:");
			sb.Append(initializePanel);
			sb.Append("\n");

			sb.Append(tab);
			sb.Append("  canContinue:");
			sb.Append(canContinue);
			sb.Append("\n");

			sb.Append(tab);
			sb.Append("  immortalDaemonAndCircle:");
			sb.Append(immortalDaemonAndCircle);
			sb.Append("\n");

			if (steps != null && steps.Length > 0)
			{
				tab += "  ";
				for (int i = 0; i < steps.Length; i++)
				{
					steps[i].Dump(sb, tab, i);
				}
			}
		}

		public bool Parse(JSONObject json)
		{
			return Parse(json, null);
		}

		/// <summary>
		/// Two wrappers are unwrapped if present: a "Data" object, then a field with the given
		/// name. Both {"Data":{"quest01":{...}}} and a bare object with the same fields are
		/// therefore accepted.
		/// </summary>
		public bool Parse(JSONObject json, string name)
		{
			if (json.IsObject && json.HasField("Data"))
			{
				json = json["Data"];
			}

			if (name != null && json.IsObject && json.HasField(name))
			{
				json = json[name];
			}

			if (!json.IsObject)
			{
				return JsonTool.Log("object", false);
			}
			if (json.HasField("steps"))
			{
				JSONObject js_steps = json["steps"];
				// An explicit null clears the steps, and so does a missing key; any type other
				// than null or array fails.
				if (js_steps.IsNull)
				{
					steps = null;
				}
				else if (js_steps.IsArray)
				{
					steps = new dmQuestTutorialStepData[js_steps.list.Count];
					for (int i = 0; i < js_steps.list.Count; i++)
					{
						steps[i] = new dmQuestTutorialStepData();
						// Parsing stops at the first bad step, and fields assigned before that
						// point keep their new values.
						if (!steps[i].Parse(js_steps.list[i]))
						{
							return JsonTool.Log("steps["+i+"]", false);
						}
					}
				}
				else
				{
					return JsonTool.Log("steps",false);
				}
			}
			else
			{
				steps = null;
			}
			if (json.HasField("initMana"))
			{
				if (!json.GetField(ref initMana, "initMana"))
				{
					return JsonTool.Log("initMana", false);
				}
			}
			else
			{
				initMana = 0;
			}
			if (json.HasField("displayTimeAtReady"))
			{
				if (!json.GetField(ref displayTimeAtReady, "displayTimeAtReady"))
				{
					return JsonTool.Log("displayTimeAtReady", false);
				}

			}
			else
			{
				displayTimeAtReady = false;
			}
			if (json.HasField("displayTimeAtPlay"))
			{
				if (!json.GetField(ref displayTimeAtPlay, "displayTimeAtPlay"))
				{
					return JsonTool.Log("displayTimeAtPlay", false);
				}
			}
			else
			{
				displayTimeAtPlay = false;
			}
			if (json.HasField("startOnPreReady"))
			{
				if (!json.GetField(ref startOnPreReady, "startOnPreReady"))
				{
					return JsonTool.Log("startOnPreReady", false);
				}
			}
			else
			{
				startOnPreReady = false;
			}
			if (json.HasField("controlReadyEnd"))
			{
				if (!json.GetField(ref controlReadyEnd, "controlReadyEnd"))
				{
					return JsonTool.Log("controlReadyEnd", false);
				}
			}
			else
			{
				// A missing key resets this to false, not to the true given by the initializer.
				controlReadyEnd = false;
			}
			if (json.GetField("canRealtimeEvolve"))
			{
				if (!json.GetField(ref canRealtimeEvolve, "canRealtimeEvolve"))
				{
					return JsonTool.Log("canRealtimeEvolve", false);
				}
			}
			else
			{
				canRealtimeEvolve = false;
			}
			if (json.GetField("canActiveSkill"))
			{
				if (!json.GetField(ref canActiveSkill, "canActiveSkill"))
				{
					return JsonTool.Log("canActiveSkill", false);
				}
			}
			else
			{
				// canActiveSkill is the one flag whose missing-key default is true.
				canActiveSkill = true;
			}
			if (json.GetField("hasResultState"))
			{
				if (!json.GetField(ref hasResultState, "hasResultState"))
				{
					return JsonTool.Log("hasResultState", false);
				}
			}
			else
			{
				hasResultState = false;
			}
			if (json.HasField("deck"))
			{
				// A fresh deck replaces the old one; a missing key leaves deck null, which makes
				// deckEnable false.
				deck = new dmQuestTutorialDeckData();
				if (!deck.Parse(json["deck"]))
				{
					return JsonTool.Log("deck", false);
				}

			}
			else
			{
				deck = null;
			}
			if (json.HasField("initializePanel"))
			{
				JSONObject js_panel = json["initializePanel"];
				// initializePanel accepts either an enum name string or a number. Write always
				// emits the number, so round trips go through the numeric branch.
				if (js_panel.IsString)
				{
					if (!JsonTool.TryParse<Panel>(js_panel, ref initializePanel))
					{
						return JsonTool.Log("initializePanel", false);
					}
				}
				else if (js_panel.IsNumber)
				{
					initializePanel = (Panel)(int)js_panel.i;
				}
				else
				{
					return JsonTool.Log("initializePanel", false);
				}
			}
			else
			{
				initializePanel = Panel.Daemon;
			}
			if (json.HasField("canContinue"))
			{
				if (!json.GetField(ref canContinue, "canContinue"))
				{
					return JsonTool.Log("canContinue", false);
				}
			}
			else
			{
				canContinue = false;
			}
			if (json.HasField("immortalDaemonAndCircle"))
			{
				if (!json.GetField(ref immortalDaemonAndCircle, "immortalDaemonAndCircle"))
				{
					return JsonTool.Log("immortalDaemonAndCircle", false);
				}
			}
			else
			{
				immortalDaemonAndCircle = false;
			}
			if (json.HasField("connectApiServer")) {
				if (!json.GetField (ref connectApiServer, "connectApiServer")) {
					return JsonTool.Log ("connectApiServer", false);
				}
			} else {
				connectApiServer = false;
			}
			return true;
		}

		/// <summary>
		/// Writes every field, including those Dump leaves out, and writes initializePanel as its
		/// integer value.
		/// </summary>
		public void Write(JsonTool.Writer writer)
		{
			writer.BeginObject();
			writer.Write("steps", steps);
			writer.Write("initMana", initMana);
			writer.Write("displayTimeAtReady", displayTimeAtReady);
			writer.Write("displayTimeAtPlay", displayTimeAtPlay);
			writer.Write("startOnPreReady", startOnPreReady);
			writer.Write("controlReadyEnd", controlReadyEnd);
			writer.Write("canRealtimeEvolve", canRealtimeEvolve);
			writer.Write("canActiveSkill", canActiveSkill);
			writer.Write("hasResultState", hasResultState);
			writer.Write("deck", deck);
			writer.Write("initializePanel", (int)initializePanel);
			writer.Write("canContinue", canContinue);
			writer.Write("immortalDaemonAndCircle", immortalDaemonAndCircle);
			writer.Write("connectApiServer", connectApiServer);
			writer.EndObject();
		}

    }
}
