/*
 * Holds every quest and group record parsed from quest-set JSON, indexed both by number and by
 * string id, plus the ordered list of quest tabs, behind one lazily created shared instance. Load
 * runs as a coroutine: it parses the quest set, then the tab list, then links each tab to its
 * records by number. Parse lets a later entry replace an earlier one with the same number or id,
 * then rebuilds the parent tree over all records. Later JSON updates change statuses or
 * achievements through the lookups, and album views get a synthetic tab and group pair built for
 * each special event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Implements the JsonTool conversion interface: Parse merges entries into the tables and Write
/// emits them back as one array.
/// </summary>
public class dmQuestDataSet : JsonTool.IJsonConvetable {
	#region テーブルデータ宣言
	// テーブルデータ
    private Dictionary<int, dmQuestBaseData> items = new Dictionary<int, dmQuestBaseData>();
    /// <summary>
    /// Secondary index by string id; records whose id is null are only in items.
    /// </summary>
    private Dictionary<string, dmQuestBaseData> idset = new Dictionary<string, dmQuestBaseData>();
	/// <summary>
	/// Replaced wholesale by Load with the sorted list from the tab file, and emptied by Clear.
	/// </summary>
	private List<dmQuestTab> tabs_ = new List<dmQuestTab>();
    public IEnumerable<dmQuestTab> tabs { get { return tabs_; } }

	/// <summary>
	/// Set only at the end of Load and cleared by Clear; LoadAsync checks it so a loaded set is not
	/// loaded twice.
	/// </summary>
	public bool loaded { get; private set; }
	/// <summary>
	/// True only while Load runs; Clear waits on it before emptying the tables.
	/// </summary>
	public bool loading { get; private set; }
	#endregion

	#region アクセサー
	/// <summary>
	/// Returns null rather than throwing when the number is unknown.
	/// </summary>
	public dmQuestBaseData Find(int questno) {
		dmQuestBaseData value = null;
		if( items.TryGetValue( questno, out value ) ) {
			return value;
		}
		return null;
	}

	/// <summary>
	/// Returns null both when the number is unknown and when the record is not a dmQuestData, for
	/// example a group.
	/// </summary>
	public dmQuestData FindQuest(int questno) {
		var item = this.Find(questno);
		if (item == null) return null;
		return item as dmQuestData;
	}

	/// <summary>
	/// questid must not be null, since Dictionary.TryGetValue throws on a null key.
	/// </summary>
	public dmQuestBaseData Find(string questid) {
		dmQuestBaseData value = null;
		if( idset.TryGetValue( questid, out value ) ) {
			return value;
		}
		return null;
	}
	public dmQuestData FindQuest(string questid) {
		var item = this.Find(questid);
		if (item == null) return null;
		return item as dmQuestData;
	}

	public bool ContainsKey( int questno ) {
		return items.ContainsKey( questno );
	}
	public bool ContainsKey( string questid ) {
		return idset.ContainsKey( questid );
	}
    #endregion

	#region SpecialEvent
	/// <summary>
	/// One album entry: the event record, the synthetic tab and top group built for it, and the
	/// lowest quest number found for its model.
	/// </summary>
	public class SpecialEventSet {
		public dmSpecialEventData special;
		public dmQuestTab tab;
		public dmQuestGroupData top;
		public int minNo;
	}
	/// <summary>
	/// Gathers each distinct non-null specialModel across all records, resolves it to an event
	/// record and builds one entry per event that resolves; models with no event record are
	/// dropped. The list follows HashSet enumeration order, so callers should not rely on it.
	/// </summary>
	public List<SpecialEventSet> CreateEventListForAlbum() {
		var set = new HashSet<string>();
		foreach( var value in items ) {
			if( value.Value.specialModel == null ) continue;
			set.Add( value.Value.specialModel );
		}

		var list = new List<SpecialEventSet>();
		foreach( var value in set ) {
			var special = dmSpecialEventDataSet.Find( value );
			// This one model id takes its event record from a dedicated factory instead of the
			// lookup result.
			if (value == "SPsummer2018")
				special = dmSpecialEventDataSet.CreateSPsummer2018();
			if (special == null) continue;

			var event_set = new SpecialEventSet();
			event_set.special = special;
			this.CreateEventDataForAlbum(special, out event_set.tab, out event_set.top, out event_set.minNo);
			list.Add(event_set);
		}
		return list;
	}
	/// <summary>
	/// Builds, for one event model, a synthetic top group whose children are the event's root
	/// records (those with no parent) and a tab holding only that group. Example: records 305, 301
	/// and 310 share the model and 301 and 305 have no parent, so minNo is 301, top.children holds
	/// 301 and 305 in dictionary order, and tab.quests is {301, 305, 310}.
	/// </summary>
	private void CreateEventDataForAlbum(dmSpecialEventData special, out dmQuestTab tab, out dmQuestGroupData top, out int minNo)
	{
		tab = null;
		top = null;
		// Stays int.MaxValue when no record has this model; then nolist is empty, so normally
		// ref1st stays null, top has no children and tab.quests is empty.
		minNo = int.MaxValue;
		var rootlist = new List<dmQuestBaseData>();
        var nolist = new HashSet<int>();

        foreach( var pair in items ) {
			var data = pair.Value;
			// special.specialModel must be non-null; records whose model is null never match,
			// because string Equals with a null argument is false.
			if(!special.specialModel.Equals(data.specialModel)) continue;
			if( data.parent == null ) rootlist.Add(data);
			if( minNo > data.no ) minNo = data.no;
			nolist.Add( data.no );
		}

		// ref1st supplies caption, images, section and chapter: the lowest-numbered matching
		// record when it is a key of items, else the first matching key met while enumerating.
		dmQuestBaseData ref1st = null;
		if(!items.TryGetValue(minNo, out ref1st)) {
			// minNo が特殊なデータの場合に備えて正規リソースを探して使用する
			foreach( var pair in items ) {
				if(nolist.Contains(pair.Key)) {
					ref1st = pair.Value;
					break;
				}
			}
		}

		// top is never added to items, so Find cannot reach it, and its childData is filled
		// directly instead of through MakeTree.
		top = new dmQuestGroupData();
		top.no = int.MaxValue; // 特殊なnoにすることで後のclone時や検索処理で除外する
		top.id = "ALBUM_GROUP_EVENTTOP_"+special.specialModel;
		top.name = special.name;
		top.caption = string.Empty;
		top.captionImage = null;
		top.icon = null;
		top.status = dmQuestData.Status.Normal;
		top.condition = null;
		top.triggerExplain = string.Empty;
		top.genre = dmQuestData.Genre.Event;
		top.section = 0;
		top.chapter = 0;
		top.campaign = dmQuestData.Campaign.None;
		top.specialModel = special.specialModel;

		// Root records are attached without SetParent, so their parent stays null.
		top.childData.AddRange( rootlist );
		foreach(var child in rootlist) {
			top.children.Add(child.no);
		}

		if (ref1st != null) {
			top.caption = ref1st.caption;
			top.captionImage = ref1st.captionImage;
			top.icon = ref1st.icon;
			top.section = ref1st.section;
			top.chapter = ref1st.chapter;
		}

		tab = new dmQuestTab();
		tab.title = special.name;
		tab.id = special.specialModel;
		tab.genre = dmQuestData.Genre.Event;

		// icon and bg fall back to null when no reference record was found.
		tab.icon = ref1st == null ? null : ref1st.icon;
		tab.bg = ref1st == null ? null : ref1st.bg;
		tab.bundle = null;
		tab.sortorder = dmQuestTab.SortOrder.Section;
		
		// childData is filled directly because a MakeTree call on this tab would look up
		// int.MaxValue in items and, unless some record has that number, drop top.
		tab.childData.Add(top);
		tab.children.Add(top.no);
		// quests is the same HashSet instance built above, not a copy.
		tab.quests = nolist;
	}
	#endregion

	#region 通信結果からの更新
	/// <summary>
	/// Accepts either an object keyed by quest number or id, or an array of objects each holding no
	/// and status; any other JSON returns false with nothing reset. In both forms every record's
	/// status is reset first, so records absent from the response end up in their reset state.
	/// </summary>
	public bool UpdateStatusAll(JSONObject json)
    {
        if (json.IsObject)
        {
            foreach (var quest in items)
            {
                quest.Value.ResetStatus();
            }

            for (var i = 0; i < json.Count; ++i)
            {
                int no = 0;
                dmQuestBaseData obj = null;
                // A key that parses as an integer is looked up by number, any other key by id:
                // "12" finds record 12, while "Q0001" goes to idset, so a numeric-looking id is
                // never looked up by id.
                if (int.TryParse(json.keys[i], out no))
                {
                    obj = this.Find(no);
                }
                else
                {
                    obj = this.Find(json.keys[i]);
                }

                if (obj != null)
                {
                    // A failed update aborts at once: records handled before it keep their new
                    // status and no tab's MakeStatus runs.
                    if (!obj.UpdateStatus(json.list[i]))
                    {
                        return JsonTool.Log("UpdateStatusAll at " + i + " by " + json, false);
                    }
                }
                else
                {
                    // Unknown keys are only logged, unlike the array form, which aborts on an
                    // unknown number.
                    JsonTool.Log("UpdateStatusAll NOT FOUND at " + i + " by " + json, false);
                }
            }

            // Tabs recompute aggregate statuses only after every record has been updated, since
            // group status is derived from the children.
            foreach (var tab in tabs)
            {
                tab.MakeStatus();
            }
            return true;
        }
        if (json.IsArray)
        {
            // いったんリセット
            foreach (var quest in items)
            {
                quest.Value.ResetStatus();
            }

            foreach (var one in json.list)
            {
                int no = 0;
                if (!one.IsObject)
                {
                    return JsonTool.Log("UpdateStatusAll not object: " + one, false);
                }
                // Array elements are matched by number only; an id field is not consulted.
                if( !one.GetField(ref no, "no") ) {
					return JsonTool.Log( "UpdateStatusAll not found: no", false );
				}
                if( !one.HasField( "status" ) ) {
					return JsonTool.Log( "UpdateStatusAll not found: status", false );
				}
				dmQuestBaseData obj = this.Find(no);
				if( obj == null ) {
					return JsonTool.Log( "UpdateStatusAll not found: " + no, false );
				}
                // Only the status field is passed here, whereas UpdateStatus passes the whole
                // object.
                if (!obj.UpdateStatus(one["status"]))
                {
                    return JsonTool.Log("UpdateStatusAll broken format: " + one, false);
                }
            }

            foreach( var tab in tabs ) {
                tab.MakeStatus();
			}
			return true;
        }
        return false;
    }

	/// <summary>
	/// Accepts the achievement object directly or wrapped under an achieve field; no takes priority
	/// over id, and with neither field the call returns false without logging.
	/// </summary>
	public bool UpdateAchievement(JSONObject json) {
		if(json.IsObject && json.HasField( "achieve" )) json = json["achieve"];
		if(!json.IsObject) return JsonTool.Log( "achievement must be object", false );

		int no = 0;
		if(json.GetField(ref no, "no")) {
			var data = this.Find( no );
			if( data == null ) return JsonTool.Log( "not found quest: "+no, false );
			return data.UpdateAchievement( json );
		}
		var questid = string.Empty;
		if(json.GetField(ref questid, "id")) {
			var data = this.Find( questid );
			if( data == null ) return JsonTool.Log( "not found quest:"+questid, false );
			return data.UpdateAchievement( json );
		}
		return false;
	}

	/// <summary>
	/// Needs an object with a numeric no; unknown numbers and malformed input return false
	/// silently, and the whole object goes to the record's UpdateStatus. Tab statuses are not
	/// recomputed here.
	/// </summary>
	public bool UpdateStatus(JSONObject json) {
		int no = 0;
		if(!json.IsObject) return false;
		if(!json.HasField( "no" )) return false;
		if(!json.GetField(ref no, "no")) return false;

		var data = this.Find(no);
		if(data == null) return false;
		return data.UpdateStatus(json);
	}
	#endregion

	#region ロード

	#region インナークラス
    /// <summary>
    /// Wrapper that lets the tab file be parsed through the same loader interface as the quest set;
    /// it accepts a bare list or one wrapped under questtabset.
    /// </summary>
    class TabList : JsonTool.IJsonConvetable {
        public List<dmQuestTab> tabs = new List<dmQuestTab>();

		public bool Parse(JSONObject json) {
			if(json.IsObject && json.HasField( "questtabset" )) json = json["questtabset"];
			if (!JsonTool.ParseList(json, ref tabs)) return false;
			tabs.Sort(Comparator);
			return true;
		}

		public void Write(JsonTool.Writer writer) {
			writer.Write(tabs);
		}

		/// <summary>
		/// Sorts by the genre's numeric value, then by id with string.CompareTo; for example a tab
		/// of genre 1 sorts before one of genre 2 whatever their ids.
		/// </summary>
		static int Comparator(dmQuestTab tab1, dmQuestTab tab2) {
			if(tab1.genre != tab2.genre) return (int)tab1.genre - (int)tab2.genre;
			return tab1.id.CompareTo(tab2.id);
		}

    }
	#endregion

	#region パーサー
    /// <summary>
    /// Merges into the existing tables without clearing them, so repeated calls layer data; entries
    /// that dmQuestBaseData.Create rejects are skipped silently.
    /// </summary>
    public bool Parse(JSONObject json)
    {
        if (json.IsObject && json.HasField("questset"))
        {
            json = json["questset"];
        }
        if( !json.IsArray ) {
			return JsonTool.Log( "not array:" + json, false );
        }

        foreach (var one in json.list)
        {
            var item = dmQuestBaseData.Create(one);
            if (item != null)
            {
                if (items.ContainsKey(item.no))    // 後配信を優先するため
                {
                    // Removing first keeps Dictionary.Add from throwing on the duplicate key.
                    items.Remove(item.no);
                }
                // Ids follow the same later-wins rule, checked separately from numbers.
                if (item.id != null && idset.ContainsKey(item.id))
                {
                    idset.Remove(item.id);
                }

                if (item.id != null)
                {
                    idset.Add(item.id, item);
                }
                items.Add(item.no, item);
            }
        }

        // Every parent link is reset before any MakeTree runs, because group MakeTree sets parents
        // on its children; interleaving the two loops would let a later reset undo a link already
        // made.
        foreach (var item in this.items)
        {
            item.Value.ResetParent();
        }
        foreach (var item in this.items)
        {
            item.Value.MakeTree(this);
        }
        return true;
    }

	/// <summary>
	/// Writes records in ascending number order, so the output does not depend on dictionary order.
	/// </summary>
	public void Write( JsonTool.Writer writer ) {
		var list = new List<int>(items.Keys);
		list.Sort();
		writer.BeginArray();
		foreach( var no in list ) {
			writer.Write( items[no] );
		}
		writer.EndArray();
	}
	#endregion

	/// <summary>
	/// Returns without action if already loaded or if a GameObject named QuestSetLoader already
	/// carries the loader component; otherwise it creates that object, whose name is what this
	/// check looks for.
	/// </summary>
	public void LoadAsync()
    {
		if( loaded ) return;

		GameObject obj = GameObject.Find("QuestSetLoader");
		if( obj != null && obj.GetComponent<dmQuestSetLoader>() != null ) return;


		obj = new GameObject("QuestSetLoader");
		obj.AddComponent<dmQuestSetLoader>();
	}

	/// <summary>
	/// Quests must be parsed before tabs, since tab MakeTree resolves children by number through
	/// Find, and yielding after each tab spreads the linking across frames.
	/// </summary>
	public IEnumerator Load() {
		this.loading = true;

		Debug.Log("LoadQuestSet at "+Time.realtimeSinceStartup);
		var questloader = new dmLoadSpecJsonPatch<dmQuestDataSet>("/questset.json",this);
        yield return questloader.Load();
		questloader = null;

		Debug.Log("LoadQuestTab at "+Time.realtimeSinceStartup);
		var tabset = new TabList();
        var tabloader = new dmLoadSpecJson<TabList>("/questtabset.json",tabset);
        yield return tabloader.Load();
        // The parsed list replaces the field, so earlier tabs are dropped rather than merged.
        this.tabs_ = tabset.tabs;

		Debug.Log("MakeTabTree at "+Time.realtimeSinceStartup);
		foreach( var tab in tabs_ ) {
			tab.MakeTree(this);
            yield return null;
		}

		this.loading = false;
		this.loaded = true;
	}
	/// <summary>
	/// Waits for a running Load to finish so the tables are not cleared mid-parse, then empties
	/// them; loaded goes false so LoadAsync will load again.
	/// </summary>
	public IEnumerator Clear() {
		while (loading) yield return null;

		this.items.Clear();
		this.idset.Clear();

		this.tabs_.Clear();

		this.loaded = false;
	}
	#endregion

	#region シングルトン
	private static dmQuestDataSet instance_;
	/// <summary>
	/// Created on first access; Instance returns the same object.
	/// </summary>
	public static dmQuestDataSet Get() {
		if( instance_ == null ) instance_ = new dmQuestDataSet();
		return instance_;
	}
	public static dmQuestDataSet Instance {
		get { return Get(); }
	}
    #endregion

    #region Dev
    /// <summary>
    /// Builds a standalone set with two fixed quests for development; only items is filled, so
    /// lookups by id return null, no tabs exist and no tree is built.
    /// </summary>
    public static dmQuestDataSet MakeDummy() {
		var degree = new dmQuestData.dmDegreeData();
		degree.name = "ノーマル";
		degree.enemyDivisionList = new List<dmElementData.DivisionType>(new dmElementData.DivisionType[]{
			dmElementData.DivisionType.Dark, dmElementData.DivisionType.Fire,
		});
		degree.successTrigger = new dmTriggerData(dmTrigger.CurrEnemyRemain, dmTriggerData.Genre.All, dmTriggerData.Limit.Equal, 0);
		degree.failureTrigger = new dmTriggerData(dmTrigger.CurrMasterGateHp, dmTriggerData.Genre.All, dmTriggerData.Limit.LessThan, 0);
		degree.timeLimit = 100;
		degree.recommandLevel = 11;
		degree.firstClearFees = new dmQuestData.dmFirstClearData();
		degree.firstClearFees.fees.Add( new dmRewardData(dmRewardData.Genre.Item, 23, 1) );
		degree.dropFees = new List<dmRewardData>();
		degree.dropFees.Add( new dmRewardData(dmRewardData.Genre.Item, 1000, 10) );
		degree.challenges = new List<dmQuestData.dmChallengeData>();
		degree.challenges.Add(new dmQuestData.dmChallengeData(
			new dmTriggerData(dmTrigger.QuestLapTime, dmTriggerData.Genre.All, dmTriggerData.Limit.GreaterThan, 60),
			new dmRewardData(dmRewardData.Genre.Item, 666, 1),
			false));
		degree.challenges.Add(new dmQuestData.dmChallengeData(
			new dmTriggerData(dmTrigger.QuestLapTime, dmTriggerData.Genre.All, dmTriggerData.Limit.GreaterThan, 60),
			new dmRewardData(dmRewardData.Genre.Item, 666, 1),
			false));
		degree.challenges.Add(new dmQuestData.dmChallengeData(
			new dmTriggerData(dmTrigger.QuestLapTime, dmTriggerData.Genre.All, dmTriggerData.Limit.GreaterThan, 60),
			new dmRewardData(dmRewardData.Genre.Item, 666, 1),
			false));
		degree.subCharas = new List<dmQuestData.dmSubCharacterData>();
		degree.masterExp = 10001;
		degree.skillExp = 1001;

		var quest = new dmQuestData();
		quest.no = 1;
		quest.id = "Q0001";
		quest.name = "くえすと１";
		quest.triggerExplain = "クエスト１の発生条件";
		quest.genre = dmQuestData.Genre.MainStory;
		quest.section = 2;
		quest.chapter = 9;
		quest.icon = "http://www.nordeto.com/icon.ico";
		quest.stamina = 20;
		quest.beforeScenarioId = "404";
		quest.afterScenarioId = "405";
		quest.canRemainDisplay = false;
		quest.canContinue = true;
		quest.degrees.Add( degree );

		var degree2 = new dmQuestData.dmDegreeData();
		degree2.enemyDivisionList = new List<dmElementData.DivisionType>(){dmElementData.DivisionType.Water};
		degree2.successTrigger = new dmTriggerData(dmTrigger.CurrEnemyRemain, dmTriggerData.Genre.All, dmTriggerData.Limit.Equal, 0);
		degree2.failureTrigger = new dmTriggerData(dmTrigger.CurrMasterGateHp, dmTriggerData.Genre.All, dmTriggerData.Limit.LessThan, 0);
		degree2.timeLimit = 90;
		degree2.recommandLevel = 111;
		degree2.firstClearFees = new dmQuestData.dmFirstClearData();
		degree2.firstClearFees.fees.Add( new dmRewardData(dmRewardData.Genre.Item, 1, 1) );
		degree2.dropFees = new List<dmRewardData>();
		degree2.dropFees.Add( new dmRewardData(dmRewardData.Genre.Item, 2, 1) );
		degree2.challenges = new List<dmQuestData.dmChallengeData>();
		degree2.challenges.Add(new dmQuestData.dmChallengeData(
			new dmTriggerData(dmTrigger.QuestLapTime, dmTriggerData.Genre.All, dmTriggerData.Limit.LessThan, 55),
			new dmRewardData(dmRewardData.Genre.Item, 33330, 100),
			true));
		degree2.subCharas = new List<dmQuestData.dmSubCharacterData>();
		degree2.subCharas.Add(new dmQuestData.dmSubCharacterData(1,1111,"1111name",10,0,0,0,1,0,new int[]{22,23},10,false));
		degree2.masterExp = 1001;
		degree2.skillExp = 101;

		var quest2 = new dmQuestData();
		quest2.no = 2;
		quest2.id = "Q0002";
		quest2.name = "くえすと２";
		quest2.triggerExplain = "クエスト２の発生条件";
		quest2.genre = dmQuestData.Genre.Normal;
		quest2.section = 1;
		quest2.chapter = 2;
		quest2.icon = "http://www.nordeto.com/icon2.ico";
		quest2.stamina = 5;
		quest2.beforeScenarioId = "44";
		quest2.afterScenarioId = "45";
		quest2.canRemainDisplay = true;
		quest2.canContinue = false;
		quest2.degrees.Add( degree2 );

		var set = new dmQuestDataSet();
		set.items.Add( quest.no, quest );
		set.items.Add( quest2.no, quest2 );
		return set;
	}
	#endregion
}
