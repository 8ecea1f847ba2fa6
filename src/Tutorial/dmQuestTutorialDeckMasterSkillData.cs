/*
 * Master skill entry in a tutorial deck, with a required id and level; ToString gives e.g.
 * "Masterskill:m1(level:3)" for the deck's Dump. A non-object fails without logging.
 */
using UnityEngine;

namespace Tutorial
{
	/// <summary>
	/// デッキ内のマスタースキルデータ
	/// </summary>
	[System.Serializable]
    public class dmQuestTutorialDeckMasterSkillData : JsonTool.IJsonConvetable
    {
        /// <summary>
        /// マスターのID
        /// </summary>
        public string id;

        /// <summary>
        /// レベル
        /// </summary>
        public int level;

        public bool Parse(JSONObject json)
        {
            if (!json.IsObject)
            {
                return false;
            }

            if (!json.GetField(ref id, "id"))
            {
                return JsonTool.Log("id",false);
            }

            if (!json.GetField(ref level, "level"))
            {
                return JsonTool.Log("level",false);
            }
            return true;
        }

		public override string ToString()
		{
			return string.Format("Masterskill:{0}(level:{1})", id, level);
		}

        public void Write(JsonTool.Writer writer)
        {
            writer.BeginObject();
            writer.Write("id", id);
            writer.Write("level", level);
            writer.EndObject();
        }
    }
}
