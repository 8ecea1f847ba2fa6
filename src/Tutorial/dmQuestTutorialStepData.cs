/*
 * Holds one quest tutorial step and converts it to and from JSON. Parse fills the step's fields
 * from a JSON object, passing each actionFlagList entry to ActionFlag.Parse and each execList
 * pair's value to ExecData.Parse. Write emits the same field names with every enum as its integer
 * value. Each enum field is read either as a member-name string or as a number. Dump renders a
 * parsed step as indented text, printing for each exec kind only the fields that kind uses.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Tutorial
{
    [System.Serializable]
	public class dmQuestTutorialStepData : JsonTool.IJsonConvetable
	{
		/// <summary>
		/// JSON may give an Action by name or by its integer position, and Write stores the
		/// integer, so reordering these members changes what stored numbers mean.
		/// </summary>
		[System.Serializable]
		public enum Action
		{
			PauseButton,
			SlotButton,
			PanelAll,
			PanelDaemon,
			PanelMonster,
			PanelGimmick,
			PanelMasterskill,
			SummonAll,
			SummonDaemon,
			SummonMonster,
			SummonGimmick,
			SummonMasterskill,
			SummonDaemon1,
			SummonDaemon2,
			SummonDaemon3,
			SummonDaemon4,
			SummonDaemon5,
			SummonMonster1,
			SummonMonster2,
			SummonMonster3,
			SummonMonster4,
			SummonMonster5,
			SummonGimmick1,
			SummonGimmick2,
			SummonGimmick3,
			SummonGimmick4,
			SummonGimmick5,
			SummonMasterskill1,
			SummonMasterskill2,
			SummonMasterskill3,
			SummonMasterskill4,
			SummonMasterskill5,
		}
		[System.Serializable]
		public enum Exec
		{
			ReadyStart,
			ReadyEnd,
			Clear,
			CameraMove,
			Finger,
			SkillGaugeMax,
			PanelChange,
			FlashOut,
			Plate,
			Mask,
			Hyperplasia,
			Suspend,
		}
		[System.Serializable]
		public enum FingerDir
		{
			RightUp,
			RightDown,
			LeftUp,
			LeftDown,
		}
		/// <summary>
		/// None is an alias for NoChange, so both names give the value 0, while On is 1 and Off is
		/// 2.
		/// </summary>
		[System.Serializable]
		public enum Flag
		{
			NoChange,
			On,
			Off,
			None = NoChange,
		}
		[System.Serializable]
		public enum Next
		{
			Click = 0, //クリック
			Elapsed = 1, //時間経過で次へ
			SlotButton = 2, //スロットボタンで次へ
			PanelDecide = 3, //パネル選択決定で次へ
			SummonButton = 4, //召喚ボタンで次へ
			SummonDecide = 5, //召喚決定で次へ
			MasterSkillButton = 6, //マスタースキルボタンで次へ
			MasterSkillDecide = 7, //マスタースキル選択決定で次へ
			EnemyKill1 = 8, //敵1体キルで次へ
			EnemyKill2 = 9,
			EnemyKill3 = 10,
			EnemyKill4 = 11,
			EnemyKill5 = 12,
			EnemyKill6 = 13,
			EnemyKill7 = 14,
			EnemyKill8 = 15,
			EnemyKill9 = 16,
			EnemyKill10 = 17,
			CharaDetailEnemy = 18, //敵キャラ詳細表示で次へ
			CharaDetailFriend = 19, //味方キャラ詳細表示で次へ
			CloseCharadDetail = 20, //キャラ詳細を閉じるで次へ
		}
		[System.Serializable]
		public enum PanelTarget
		{
			Daemon,
			Monster,
			Gimmick,
			Masterskill,
		}

		/// <summary>
		/// Pairs an Action with a Flag; in JSON both keys are required, and Parse fails if either
		/// is missing or is neither a string nor a number.
		/// </summary>
		[System.Serializable]
		public struct ActionFlag : JsonTool.IJsonConvetable
		{
			public Action action;
			public Flag flag;

			public ActionFlag(Action action,Flag flag)
			{
				this.action=action;
				this.flag=flag;
			}

			public bool Parse(JSONObject json)
			{
				if(!json.IsObject)
					return JsonTool.Log("ActionFlag");
				if(!json.HasField("action"))
					return JsonTool.Log("action");
				if(!json.HasField("flag"))
					return JsonTool.Log("flag");
				JSONObject jaction=json["action"];
				if(jaction.IsString)
				{
					if(!JsonTool.TryParse(jaction,ref action))
					{
						return JsonTool.Log("action");
					}
				}
				else
				if(jaction.IsNumber)
				{
					// A number is cast straight to Action, e.g. 3 gives PanelDaemon.
					action=(Action)jaction.i;
				}
				else
				{
					return JsonTool.Log("action");
				}
				// The same local is reused to read the flag field.
				jaction=json["flag"];
				if(jaction.IsString)
				{
					if(!JsonTool.TryParse(jaction,ref flag))
					{
						return JsonTool.Log("flag");
					}
				}
				else
				if(jaction.IsNumber)
				{
					flag=(Flag)jaction.i;
				}
				else
				{
					return JsonTool.Log("flag");
				}
				return true;
			}
			public void Write(JsonTool.Writer writer)
			{
				writer.BeginObject();
				writer.Write("action",(int)action);
				writer.Write("flag",(int)flag);
				writer.EndObject();
			}
		}

		/// <summary>
		/// Parameters for one exec entry; which fields matter depends on the Exec key (see Dump),
		/// but every field is parsed and written for all keys.
		/// </summary>
		[System.Serializable]
		public class ExecData : JsonTool.IJsonConvetable
		{
			public Vector3 pos;
			public Vector3 moveTo;
			public FingerDir fingerDir;
			public Flag fingerAnim;
			public string targetElementId;
			public PanelTarget targetPanel;
			public dmChipPos chipPos;
			public Rect maskRect;

			public ExecData()
			{
			}
			public bool Parse(JSONObject json)
			{
				// Every field is reset before reading, so a key absent from the JSON takes these
				// defaults rather than a value left from an earlier parse; a failing parse returns
				// with the fields read so far already set.
				pos=Vector3.zero;
				moveTo=Vector3.zero;
				fingerDir=FingerDir.RightUp;
				fingerAnim=Flag.Off;
				targetElementId=null;
				targetPanel=PanelTarget.Daemon;
				chipPos=dmChipPos.zero;
				maskRect.Set(0,0,0,0);
				if(!json.IsObject)
				{
					return JsonTool.Log("must be object");
				}
				// Optional keys: a missing key keeps its default, but a present key in the wrong
				// form fails the whole parse.
				if(json.HasField("pos")&&!JsonTool.TryParse(json["pos"],ref pos))
				{
					return JsonTool.Log("pos");
				}
				if(json.HasField("moveTo")&&!JsonTool.TryParse(json["moveTo"],ref moveTo))
				{
					return JsonTool.Log("moveTo");
				}
				if(json.HasField("fingerDir"))
				{
					JSONObject jfingerDir=json["fingerDir"];
					if(jfingerDir.IsString)
					{
						if(!JsonTool.TryParse(jfingerDir,ref fingerDir))
						{
							return JsonTool.Log("fingerDir");
						}
					}
					else
					if(jfingerDir.IsNumber)
					{
						fingerDir=(FingerDir)jfingerDir.i;
					}
					else
					{
						return JsonTool.Log("fingerDir");
					}
				}
				if(json.HasField("fingerAnim"))
				{
					JSONObject jfingerAnim=json["fingerAnim"];
					if(jfingerAnim.IsString)
					{
						if(!JsonTool.TryParse(jfingerAnim,ref fingerAnim))
						{
							return JsonTool.Log("fingerAnim");
						}
					}
					else
					if(jfingerAnim.IsNumber)
					{
						fingerAnim=(Flag)jfingerAnim.i;
					}
					else
					{
						return JsonTool.Log("fingerAnim");
					}
				}
				if(json.HasField("targetElementId"))
				{
					if(!json.GetField(ref targetElementId,"targetElementId",null))
					{
						return JsonTool.Log("targetElementId");
					}
				}
				if(json.HasField("targetPanel"))
				{
					JSONObject jtargetPanel=json["targetPanel"];
					if(jtargetPanel.IsString)
					{
						if(!JsonTool.TryParse(jtargetPanel,ref targetPanel))
						{
							return JsonTool.Log("targetPanel");
						}
					}
					else
					if(jtargetPanel.IsNumber)
					{
						targetPanel=(PanelTarget)jtargetPanel.i;
					}
					else
					{
						return JsonTool.Log("targetPanel");
					}
				}
				if(json.HasField("chipPos"))
				{
					if(!chipPos.Parse(json["chipPos"]))
					{
						return JsonTool.Log("chipPos");
					}
				}
				// When maskRect is present, all four of x, y, width and height are required, e.g.
				// an object with only x, y and width fails on height.
				if(json.HasField("maskRect"))
				{
					JSONObject jrect=json["maskRect"];
					if(!jrect.IsObject)
					{
						return JsonTool.Log("maskRect");
					}
					float x=0;
					float y=0;
					float width=0;
					float height=0;
					if(!jrect.GetField(ref x,"x",null))
					{
						return JsonTool.Log("maskRect/x");
					}
					if(!jrect.GetField(ref y,"y",null))
					{
						return JsonTool.Log("maskRect/y");
					}
					if(!jrect.GetField(ref width,"width",null))
					{
						return JsonTool.Log("maskRect/width");
					}
					if(!jrect.GetField(ref height,"height",null))
					{
						return JsonTool.Log("maskRect/height");
					}
					maskRect.Set(x,y,width,height);
				}
				return true;
			}
			/// <summary>
			/// Writes every field whatever the Exec kind, with enums as integers, and maskRect as
			/// an object with the four keys Parse requires.
			/// </summary>
			public void Write(JsonTool.Writer writer)
			{
				writer.BeginObject();
				writer.Write("pos",pos);
				writer.Write("moveTo",moveTo);
				writer.Write("fingerDir",(int)fingerDir);
				writer.Write("fingerAnim",(int)fingerAnim);
				writer.Write("targetElementId",targetElementId);
				writer.Write("targetPanel",(int)targetPanel);
				writer.Write("chipPos",chipPos);
				writer.Write("maskRect");
				{
					writer.BeginObject();
					writer.Write("x",maskRect.x);
					writer.Write("y",maskRect.y);
					writer.Write("width",maskRect.width);
					writer.Write("height",maskRect.height);
					writer.EndObject();
				}
				writer.EndObject();
			}
		}

		[System.Serializable]
		public class ExecPair : global::Serialize.KeyAndValue<Exec,ExecData>
		{

		}
		[System.Serializable]
		public class ExecTable : global::Serialize.TableBase<Exec,ExecData,ExecPair>
		{
			public ExecTable() : base()
			{
			}
		}

		/// <summary>
		/// Replaced by a fresh list on every Parse; it stays empty when the key is absent or null.
		/// </summary>
		public System.Collections.Generic.List<ActionFlag> actionFlagList=new System.Collections.Generic.List<ActionFlag>();
		public string comment;
		public ExecTable execList=new ExecTable();
		public string voiceScript;
		[Multiline]
		public string message;
		public string sprite;
		public Next next;
		/// <summary>
		/// Parse sets this to 0 when absent; Dump prints it only when next is Elapsed.
		/// </summary>
		public float elapsed;

		/// <summary>
		/// Uses the default empty indent and index 0.
		/// </summary>
		public string Dump()
		{
			StringBuilder sb=new StringBuilder();
			Dump(sb);
			return sb.ToString();
		}
		/// <summary>
		/// Appends a header line of the form [index]comment, then each field on its own line
		/// indented two more spaces. An empty voiceScript or message is skipped, but sprite is
		/// skipped only when null. Newlines in message are shown as backslash and n, so the message
		/// stays on one line.
		/// </summary>
		public void Dump(StringBuilder sb,string tab="",int index=0)
		{
			sb.AppendFormat("{0}[{1}]{2}\n",tab,index,comment);
			tab+="  ";
			if(!string.IsNullOrEmpty(voiceScript))
			{
				sb.Append(tab);
				sb.Append("voicescript:");
				sb.Append(voiceScript);
				sb.Append("\n");
			}
			if(!string.IsNullOrEmpty(message))
			{
				sb.Append(tab);
				sb.Append("message:");
				sb.Append(message.Replace("\n","\\n"));
				sb.Append("\n");
			}
			if(sprite!=null)
			{
				sb.Append(tab);
				sb.Append("sprite:");
				sb.Append(sprite);
				sb.Append("\n");
			}
			sb.Append(tab);
			sb.Append("next:");
			sb.Append(next.ToString());
			if(next==Next.Elapsed)
			{
				sb.AppendFormat("[{0}]",elapsed);
			}
			sb.Append("\n");

			// Each action flag prints as Action:Flag, e.g. SlotButton:On.
			foreach(ActionFlag actionFlag in actionFlagList)
			{
				sb.Append(tab);
				sb.Append(actionFlag.action);
				sb.Append(":");
				sb.Append(actionFlag.flag);
				sb.Append("\n");
			}

			foreach(KeyValuePair<Exec,ExecData> exec in execList.GetTable())
			{
				sb.Append(tab);
				sb.Append(exec.Key.ToString());
				// Prints only the ExecData fields that matter for each key; keys with no case
				// here, such as Hyperplasia and Suspend, print their name alone.
				switch(exec.Key)
				{
				case Exec.ReadyStart:
					break;
				case Exec.ReadyEnd:
					break;
				case Exec.Clear:
					break;
				case Exec.CameraMove:
					sb.Append(":");
					sb.Append(exec.Value.pos);
					break;
				case Exec.Finger:
					sb.Append(":");
					sb.Append(exec.Value.pos);
					sb.Append(" to ");
					sb.Append(exec.Value.moveTo);
					sb.Append(":");
					sb.Append(exec.Value.fingerDir);
					sb.Append(":");
					sb.Append(exec.Value.fingerAnim);
					break;
				case Exec.SkillGaugeMax:
					sb.Append(":");
					sb.Append(exec.Value.targetElementId);
					break;
				case Exec.PanelChange:
					sb.Append(":");
					sb.Append(exec.Value.targetPanel);
					break;
				case Exec.FlashOut:
					break;
				case Exec.Plate:
					sb.Append(":");
					sb.Append(exec.Value.chipPos);
					break;
				case Exec.Mask:
					sb.Append(":");
					sb.Append(exec.Value.maskRect);
					break;
				}
				sb.Append("\n");
			}
		}

		/// <summary>
		/// Returns false at the first field that fails, with earlier fields already assigned.
		/// comment is the only required key, and the others fall back to defaults when absent.
		/// </summary>
		public bool Parse(JSONObject json)
		{
			if(!json.IsObject)
			{
				return JsonTool.Log("stepdata");
			}
			if(!json.GetField(ref comment,"comment",null))
			{
				return JsonTool.Log("comment");
			}
			// Tests whether the key is present; a JSON null there yields an empty list.
			if(json.GetField("actionFlagList"))
			{
				JSONObject jactionFlagList=json["actionFlagList"];
				if(jactionFlagList.IsNull)
				{
					actionFlagList=new System.Collections.Generic.List<ActionFlag>();
				}
				else
				if(jactionFlagList.IsArray)
				{
					actionFlagList=new System.Collections.Generic.List<ActionFlag>();
					foreach(JSONObject jactionFlag in jactionFlagList.list)
					{
						ActionFlag actionFlag=new ActionFlag();
						if(!actionFlag.Parse(jactionFlag))
						{
							return JsonTool.Log("actionFlagList:"+jactionFlag.ToString());
						}
						actionFlagList.Add(actionFlag);
					}
				}
				else
				{
					return JsonTool.Log("actionFlagList");
				}
			}
			else
			{
				actionFlagList=new System.Collections.Generic.List<ActionFlag>();
			}
			// execList must be an object whose list array holds objects with Key and Value, the
			// same shape Write emits.
			if(json.GetField("execList"))
			{
				Exec key=Exec.Clear;
				ExecData value;

				JSONObject jexecTable=json["execList"];
				if(!jexecTable.IsObject)
				{
					return JsonTool.Log("execList");
				}
				jexecTable=jexecTable["list"];
				if(!jexecTable.IsArray)
				{
					return JsonTool.Log("execList");
				}
				foreach(JSONObject jpair in jexecTable.list)
				{
					if(!jpair.IsObject)
					{
						return JsonTool.Log("execList");
					}
					JSONObject jkey=jpair["Key"];
					JSONObject jvalue=jpair["Value"];
					if(jkey.IsString)
					{
						if(!JsonTool.TryParse(jkey,ref key))
						{
							return JsonTool.Log("execList:Key:"+jkey.ToString());
						}
					}
					else
					if(jkey.IsNumber)
					{
						key=(Exec)jkey.i;
					}
					else
					{
						return JsonTool.Log("execList:Key");
					}

					// Each pair gets its own ExecData, so entries never share an instance.
					value=new ExecData();
					if(!value.Parse(jvalue))
					{
						return JsonTool.Log("execList:Value:"+jvalue.ToString());
					}
					execList.SetValue(key,value);
				}
			}

			if(json.HasField("voiceScript"))
			{
				if(!json.GetField(ref voiceScript,"voiceScript",null))
				{
					return JsonTool.Log("voiceScript");
				}
				// An empty string is stored as null, so Dump and Write treat it like an absent
				// field.
				if(string.IsNullOrEmpty(voiceScript))
				{
					voiceScript=null;
				}
			}
			else
			{
				voiceScript=null;
			}

			if(json.HasField("message"))
			{
				if(!json.GetField(ref message,"message",null))
				{
					return JsonTool.Log("message");
				}
				if(string.IsNullOrEmpty(message))
				{
					message=null;
				}
				else
				{
					// The two characters backslash and n become a real newline and backslash and r
					// are dropped, so literal text a\r\nb becomes a, newline, b.
					message=message.Replace("\\r",string.Empty).Replace("\\n","\n");
				}
			}
			else
			{
				message=null;
			}
            if (json.HasField("sprite"))
            {
                if (!json.GetField(ref sprite, "sprite", null))
                {
                    return JsonTool.Log("sprite");
                }
				if(string.IsNullOrEmpty(sprite))
				{
					sprite=null;
				}
            }
            else
            {
                sprite = null;
            }
			if(json.HasField("next"))
			{
				JSONObject jnext=json["next"];
				if(jnext.IsString)
				{
					if(!JsonTool.TryParse(jnext,ref next))
					{
						return JsonTool.Log("next");
					}
				}
				else
				if(jnext.IsNumber)
				{
					next=(Next)jnext.i;
				}
				else
				{
					return JsonTool.Log("next");
				}
			}
			else
			{
				// A step with no next key advances on elapsed time, and elapsed is 0 unless given.
				next=Next.Elapsed;
			}
			if(json.HasField("elapsed"))
			{
				if(!json.GetField(ref elapsed,"elapsed",null))
				{
					return JsonTool.Log("elapsed");
				}
			}
			else
			{
				elapsed=0;
			}
			return true;
		}

		/// <summary>
		/// execList is always written, even when empty.
		/// </summary>
		public void Write(JsonTool.Writer writer)
		{
			// Field order and shapes follow Parse: enums as integers, and execList as an object
			// holding a list of Key and Value objects.
			writer.BeginObject();
			writer.Write("comment",comment);
			writer.Write("actionFlagList",actionFlagList);

			writer.Write("execList");
			writer.BeginObject();
			writer.Write("list");
			writer.BeginArray();
			foreach(KeyValuePair<Exec,ExecData> kv in execList.GetTable())
			{
				writer.BeginObject();
				writer.Write("Key",(int)kv.Key);
				writer.Write("Value",kv.Value);
				writer.EndObject();
			}
			writer.EndArray();
			writer.EndObject();

			writer.Write("voiceScript",voiceScript);
			writer.Write("message",message);
			writer.Write("sprite",sprite);
			writer.Write("next",(int)next);
			writer.Write("elapsed",elapsed);

			writer.EndObject();
		}
	}
}
