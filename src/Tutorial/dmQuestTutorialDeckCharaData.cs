/*
 * One character entry in a tutorial deck: an id and level that must be present, plus optional
 * active and passive skill levels. Parse reads it from JSON, Write writes the same keys back, and
 * ToString gives the one-line form used by the deck's Dump.
 */
using UnityEngine;

namespace Tutorial
{
    /// <summary>
    /// デッキ内のキャラデータ
    /// </summary>
    [System.Serializable]
    public class dmQuestTutorialDeckCharaData : JsonTool.IJsonConvetable
    {
        public override string ToString()
        {
            // Example: id "c1", level 5, active 2 and passive [1,3] give "Character:c1(level:5,
            // active:2, passive:1, 3)". An active level of 0 and an empty passive array are both
            // left out.
            string txt = string.Format("Character:{0}(level:{1}", id, level);
            if (activeSkillLevel > 0)
            {
                txt += ", active:" + activeSkillLevel;
            }
            if (passiveSkillLevel != null && passiveSkillLevel.Length > 0)
            {
                txt += ", passive:";
                for (int i = 0; i < passiveSkillLevel.Length; i++)
                {
                    if(i > 0)
                    {
                        txt += ", ";
                    }
                    txt += passiveSkillLevel[i];
                }
            }
            txt += ")";
            return txt;
        }

        /// <summary>
        /// キャラID
        /// </summary>
        public string id;

        /// <summary>
		/// キャラレベル
		/// </summary>
		public int level;

        /// <summary>
        /// アクティブスキルレベル
        /// </summary>
        public int activeSkillLevel;

        /// <summary>
		/// パッシブスキルレベル
		/// </summary>
		public int[] passiveSkillLevel;

        public bool Parse(JSONObject json)
        {
            // A non-object fails without logging; the callers that use this class log the array
            // index instead.
            if (!json.IsObject)
            {
                return false;
            }
            // id and level are required, and either one missing or invalid fails the entry.
            if (!json.GetField(ref id, "id"))
            {
                return JsonTool.Log("id", false);
            }
            if (!json.GetField(ref level, "level"))
            {
                return JsonTool.Log("level", false);
            }
            if (json.HasField("activeSkillLevel"))
            {
                if (!json.GetField(ref activeSkillLevel, "activeSkillLevel"))
                {
                    return JsonTool.Log("activeSkillLevel", false);
                }
            }
            else
            {
                // A missing active skill level is stored as 0, which ToString then leaves out.
                activeSkillLevel = 0;
            }
            // There is no else branch, so a missing key leaves passiveSkillLevel as it was, which
            // is null on a new instance.
            if (json.HasField("passiveSkillLevel"))
            {
                JSONObject skillset = json["passiveSkillLevel"];
                if (skillset.IsNull)
                {
                    passiveSkillLevel = null;
                }
                else if (skillset.IsArray)
                {
                    passiveSkillLevel = new int[skillset.list.Count];
                    for (int i = 0; i < skillset.list.Count; i++)
                    {
                        // Any non-number element fails the whole entry, and the failing index is
                        // logged.
                        if(!skillset.list[i].IsNumber)
                        {
                            return JsonTool.Log("passiveSkillLevel:" + i, false);                        
                        }
                        passiveSkillLevel[i] = (int)skillset.list[i].i;
                    }
                }
                else
                {
                    return JsonTool.Log("passiveSkillLevel", false);
                }
            }
            return true;
        }

        /// <summary>
        /// Always writes all four keys, including a zero active level and a null passive array.
        /// </summary>
        public void Write(JsonTool.Writer writer)
        {
            writer.BeginObject();
            writer.Write("id", id);
            writer.Write("level", level);
            writer.Write("activeSkillLevel", activeSkillLevel);
            writer.Write("passiveSkillLevel", passiveSkillLevel);
            writer.EndObject();
        }

    }
}
