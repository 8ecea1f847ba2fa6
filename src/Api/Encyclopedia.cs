/*
 * Reads the encyclopedia: Characters gets the player's character entries and Items gets a set of
 * item numbers. Characters adds a placeholder for each element flagged for the encyclopedia that
 * the reply leaves out, built by CharaData.Create in the Unknown state at level 1. Each CharaData
 * builds its dmCharacter once through MakeCharacter, and its Parse can also mark an element's
 * realtime evolution as acquired and save it.
 */
using System.Collections.Generic;

namespace Api
{
	namespace Encyclopedia
	{
		/// <summary>
		/// 図鑑内キャラリスト取得.
		/// </summary>
		public class Characters : ApiBase
		{
	        public List<CharaData> characters = new List<CharaData>();

			public Characters()
			{
			}

			override public string endPoint { get{ return "/encyclopedia/characters"; } }
			override public Method method { get{ return Method.Get; } }

			/// <summary>
			/// パース
			/// </summary>
			public override bool Parse(JSONObject json)
			{
				var list = new List<CharaData>();
				if (!json.IsObject)
				{
					return false;
				}

				if (!json.HasField("characters"))
				{
					return false;
				}

			    // Entries are parsed into a local list, and characters is replaced only at the
			    // end, so any failure keeps the previous result.
			    if (!JsonTool.ParseList(json["characters"], ref list))
				{
					return false;
				}

			    var lazyData = dmElementDataSet.Get().lazyData();
			    if (lazyData == null)
			        return false;

			    var dic = new Dictionary<int, CharaData>();
			    // Keyed by no; a duplicate no in the reply makes Dictionary.Add throw.
			    foreach (var c in list)
			        dic.Add(c.no, c);

			    // Server entries take priority: an element is added only when the reply has no
			    // entry for it and its isDisplayEncyclopedia flag is set.
			    foreach (var p in lazyData.elemset)
			    {
			        if (dic.ContainsKey(p.Key))
			            continue;
			        
			        var elem = dmElementDataSet.Get().Find(p.Key);
			        if (elem.isDisplayEncyclopedia)
			            dic.Add(elem.no, CharaData.Create(elem.no));
			    }

			    // The list is built from the dictionary's values, so its order is not guaranteed
			    // to follow no.
			    characters = new List<CharaData>(dic.Values);
			    return true;
			}

			public override void Write(JsonTool.Writer writer)
			{
			}
		}

		public class CharaData : JsonTool.IJsonConvetable
		{
			public enum State
			{
				Unknown = 0,
				Hidden,
				Open,
			}

			public int			no;
			public State		state;
			public int			level;
			public int			maten;
			public int			activeSkill;
			public List<int>	passiveSkill;
			public List<int>	bonus;

			public dmCharacter	chara;
			public int			dictionary;

			public CharaData()
			{
			}

		    public static CharaData Create(int elemno)
		    {
		        var d = new CharaData();
		        d.no            = elemno;
		        d.state         = State.Unknown;
		        d.level         = 1;
		        d.maten         = 0;
		        d.activeSkill   = 0;
		        d.passiveSkill  = null;
		        d.bonus         = null;
		        d.MakeCharacter();

		        return d;
		    }

			/// <summary>
			/// Returns the cached character if one exists, so a later Parse of the same object does
			/// not rebuild it.
			/// </summary>
			dmCharacter MakeCharacter()
			{
				if (chara != null)
				{
					return chara;
				}

                int realElemno = this.no;

                var baseElement = dmElementDataSet.Get().Find(this.no);

                // maten selects a variant element. For example, with maten 2 and three entries in
                // matens, matens[2].elementNo is used; a maten above dmParams.MaxMaten or past the
                // end of the list keeps the base no.
                if (baseElement != null && baseElement.daemon != null && baseElement.daemon.maten != null && baseElement.daemon.maten.matens != null
                    && this.maten <= dmParams.MaxMaten && this.maten < baseElement.daemon.maten.matens.Count)
                {
                    realElemno = baseElement.daemon.maten.matens[this.maten].elementNo;
                }

				chara = new dmCharacter();
				chara.Setup(0, realElemno, 0, level, 0, 0, 0, maten, false, false, false, false );
				chara.SetupSkillLevel(activeSkill, passiveSkill);
				// dictionary is copied from the base element, not from the variant.
				if (baseElement != null)
				{
					dictionary = baseElement.dictionary;
				}

				return chara;
			}

			/// <summary>
			/// パース
			/// </summary>
			public bool Parse(JSONObject json)
			{
				if (!json.IsObject)
				{
					return JsonTool.Log("must be object");
				}

				if (!json.GetField(ref no, "no")) { return JsonTool.Log("no"); }
				// Only no is required; missing level, maten and activeSkill become 0, unlike
				// Create, which uses level 1.
				if (!json.GetField(ref level, "level"))
				{
					level = 0;
				}
				if (!json.GetField(ref maten, "maten"))
				{
					maten = 0;
				}
				if (!json.GetField(ref activeSkill, "activeSkill"))
				{
					activeSkill = 0;
				}

				if (json.HasField("passiveSkill"))
				{
					passiveSkill = new List<int>();
					if (!JsonTool.ParseList(json["passiveSkill"], ref passiveSkill)) { return JsonTool.Log("passiveskill"); }
					// An empty list is stored as null, the same as a missing one, so Write leaves
					// the field out.
					if (passiveSkill.Count == 0)
					{
						passiveSkill = null;
					}
				}
				else
				{
					passiveSkill = null;
				}

				if (json.HasField("bonus"))
				{
					bonus = new List<int>();
					if (!JsonTool.ParseList(json["bonus"], ref bonus)) { return JsonTool.Log("bonus"); }
					if (bonus.Count == 0)
					{
						bonus = null;
					}
				}
				else
				{
					bonus = null;
				}

				if (!json.HasField("state"))
				{
					return JsonTool.Log ( "state not found");
				}

				// state may be a number, which is cast directly, or an enum name parsed by
				// JsonTool.TryParse; any other type fails.
				var j = json["state"];
				if (j.IsNumber)
				{
					state = (State)j.i;
				}
				else if (j.IsString)
				{
					if (!JsonTool.TryParse<State>(j, ref state))
					{
						return JsonTool.Log ( "state broken");
					}
				}
				else
				{
					return JsonTool.Log ( "state");
				}

				if (json.HasField("realtimeEvolve"))
				{
					bool acquire = false;
					if (!json.GetField(ref acquire, "realtimeEvolve"))
					{
						return JsonTool.Log("realtimeEvolve broken");
					}
					// A true flag is stored on the base element, found through baseElementNo when
					// no is a variant, and saved at once; false changes nothing.
					if (acquire)
					{
						var element = dmElementDataSet.Get().Find(no);
						if (element != null && no != element.baseElementNo)
						{
							element = dmElementDataSet.Get().Find(element.baseElementNo);
						}
						if (element != null)
						{
							element.realtimeEvolve.SetAlreadyAcquireFlag(acquire);
							element.Save();
						}
					}
				}

				MakeCharacter();

				return true;
			}

			public void Write(JsonTool.Writer writer)
			{
				writer.BeginObject();
				writer.Write("no", no);
				writer.Write("state", (int)state );
				writer.Write("level", level);
				writer.Write("maten", maten);
				// activeSkill is written only when it is above 0, and the lists only when they are
				// not null.
				if( activeSkill > 0 )
				{
					writer.Write("activeSkill", activeSkill);
				}
				if( passiveSkill != null )
				{
					writer.Write("passiveSkill", passiveSkill);
				}
				if (bonus != null )
				{
					writer.Write("bonus", bonus);
				}
				writer.EndObject();
			}

			public override string ToString()
			{
				return string.Format("{0}:{1}@{2}", no, chara == null ? "NULL" : chara.ToString(), state.ToString());
			}
		}

		public class Items : ApiBase
		{
	        public HashSet<int> items = new HashSet<int>();

			public Items()
			{
			}

			override public string endPoint { get{ return "/encyclopedia/items"; } }
			override public Method method { get{ return Method.Get; } }

			/// <summary>
			/// パース
			/// </summary>
			public override bool Parse(JSONObject json)
			{
				var list = new List<int>();
				if (!json.IsObject)
				{
					return false;
				}

				if (!json.HasField("items"))
				{
					return false;
				}

				if (!JsonTool.ParseList( json["items"], ref list))
				{
					return false;
				}

				// The set drops duplicate item numbers from the reply.
				items = new HashSet<int>(list);

				return true;
			}

			public override void Write(JsonTool.Writer writer)
			{
			}
		}
	}
}
