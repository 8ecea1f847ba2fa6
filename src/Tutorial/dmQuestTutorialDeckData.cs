/*
 * Deck for a quest tutorial, held as four arrays: daemon, monster and gimmick character entries
 * plus master skill entries. Parse clears all four and then fills those present in the JSON, and
 * Write emits the same four keys. Dump prints "Deck:" and then either one indented line per entry
 * or "none".
 */
using System.Text;
using UnityEngine;

namespace Tutorial
{
    /// <summary>
    /// クエストチュートリアルのデッキデータ
    /// </summary>
    [System.Serializable]
    public class dmQuestTutorialDeckData : JsonTool.IJsonConvetable
    {
        /// <summary>
		/// 吾輩
		/// </summary>
		public dmQuestTutorialDeckCharaData[] daemon;

        /// <summary>
		/// 怪獣
		/// </summary>
		public dmQuestTutorialDeckCharaData[] monster;

        /// <summary>
		/// ギミック
		/// </summary>
		public dmQuestTutorialDeckCharaData[] gimmick;

        /// <summary>
		/// マスタースキル
		/// </summary>
		public dmQuestTutorialDeckMasterSkillData[] masterskill;


        public string Dump()
        {
            StringBuilder sb = new StringBuilder();
            Dump(sb);
            return sb.ToString();
        }

        /// <summary>
        /// front stays true until some array prints an entry. Its first change adds the newline
        /// after "Deck:"; if nothing printed, "none" follows on the same line.
        /// </summary>
        public void Dump(StringBuilder sb, string tab = "")
        {
            bool front = true;

            sb.Append(tab);
            sb.Append("Deck:");

            DumpArray(sb, tab, "daemon", daemon, ref front);
            DumpArray(sb, tab, "monster", monster, ref front);
            DumpArray(sb, tab, "gimmick", gimmick, ref front);
            DumpArray(sb, tab, "masterskill", masterskill, ref front);

            if (front)
            {
                sb.Append("none\n");
            }
        }

        /// <summary>
        /// Null or empty arrays print nothing. Each entry becomes tab, two spaces, the name and
        /// index, then the entry's ToString, e.g. "  daemon[0]Character:c1(level:5)".
        /// </summary>
        private void DumpArray<Type>(StringBuilder sb, string tab, string name, Type[] data, ref bool first)
        {
            if (data != null && data.Length > 0)
            {
                if (first)
                {
                    first = false;
                    sb.Append("\n");
                }
                for (int i = 0; i < data.Length; i++)
                {
                    sb.Append(tab);
                    sb.AppendFormat("  {0}[{1}]",name,i);
                    sb.AppendFormat(data[i].ToString());
                    sb.Append("\n");
                }
            }
        }

        public bool Parse(JSONObject json)
        {
            // All arrays are cleared first, so a null deck, a missing key or an early failure
            // leaves those arrays null rather than keeping older data.
            daemon = null;
            monster = null;
            gimmick = null;
            masterskill = null;
            if (json.IsNull)
            {
                // A JSON null counts as a valid empty deck.
                return true;
            }
            if (!json.IsObject)
            {
                return false;
            }
            if (json.HasField("daemon"))
            {
                JSONObject js_daemon = json["daemon"];
                // Each key accepts an array or null; any other type fails. Parsing stops at the
                // first bad entry, leaving the arrays after it null.
                if (js_daemon.IsArray)
                {
                    daemon = new dmQuestTutorialDeckCharaData[js_daemon.list.Count];
                    for (int i = 0; i < js_daemon.list.Count; i++)
                    {
                        daemon[i] = new dmQuestTutorialDeckCharaData();
                        if (!daemon[i].Parse(js_daemon.list[i]))
                        {
                            return JsonTool.Log("daemon["+i+"]", false);
                        }
                    }
                }
                else if (!js_daemon.IsNull)
                {
                    return JsonTool.Log("daemon", false);
                }
            }
            if (json.HasField("monster"))
            {
                JSONObject js_menber = json["monster"];
                if (js_menber.IsArray)
                {
                    monster = new dmQuestTutorialDeckCharaData[js_menber.list.Count];
                    for (int i = 0; i < js_menber.list.Count; i++)
                    {
                        monster[i] = new dmQuestTutorialDeckCharaData();
                        if (!monster[i].Parse(js_menber.list[i]))
                        {
                            return JsonTool.Log("monster[" + i + "]",false);
                        }
                    }
                }
                else if (!js_menber.IsNull)
                {
                    return JsonTool.Log("monster", false);
                }
            }
            if (json.HasField("gimmick"))
            {
                JSONObject js_gimmick = json["gimmick"];
                if (js_gimmick.IsArray)
                {
                    gimmick = new dmQuestTutorialDeckCharaData[js_gimmick.list.Count];
                    for (int i = 0; i < js_gimmick.list.Count; i++)
                    {
                        gimmick[i] = new dmQuestTutorialDeckCharaData();
                        if (!gimmick[i].Parse(js_gimmick.list[i]))
                        {
                            return JsonTool.Log("gimmick["+i+"]", false);
                        }
                    }
                }
                else if (!js_gimmick.IsNull)
                {
                    return JsonTool.Log("gimmick", false);
                }
            }
            if (json.HasField("masterskill"))
            {
                JSONObject js_masterskill = json["masterskill"];
                if (js_masterskill.IsArray)
                {
                    masterskill = new dmQuestTutorialDeckMasterSkillData[js_masterskill.list.Count];
                    for (int i = 0; i < js_masterskill.list.Count; i++)
                    {
                        masterskill[i] = new dmQuestTutorialDeckMasterSkillData();
                        if (!masterskill[i].Parse(js_masterskill.list[i]))
                        {
                            return JsonTool.Log("masterskill[" + i + "]", false);
                        }
                    }
                }
                else if (!js_masterskill.IsNull)
                {
                    return JsonTool.Log("masterskill", false);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes all four arrays, null ones included.
        /// </summary>
        public void Write(JsonTool.Writer writer)
        {
            writer.BeginObject();
            writer.Write("daemon", daemon);
            writer.Write("monster", monster);
            writer.Write("gimmick", gimmick);
            writer.Write("masterskill", masterskill);
            writer.EndObject();
        }

    }


}
