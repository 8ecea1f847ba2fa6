/*
 * Lets the editor pick an element by ID, choose a level and preview the character it would create.
 * OnClickLoad finds the element, UpdateSpec builds a dmCharacter from it and shows its stats, and
 * the edit tool reads that character through chara when the create button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
    public class dmElemPanel : MonoBehaviour
    {
        public dmEditTool editTool;
        public InputField ElemID;
        public Text ElemType;
        public Text ElemName;
        public Text Maten;
        public InputField Level;
        public InputField Hp;
        public InputField Atk;
        public Text Dps;
        public Button CommitBtn;

        dmElementData elem_;
        int hp;
        int atk;
        [System.NonSerialized]
        public dmCharacter chara;

        /// <summary>
        /// The label is chosen once, from the edit tool's mode when this panel first becomes
        /// active: a mode name containing Edit shows EDIT, and every other name shows CREATE.
        /// </summary>
        void Start()
        {
            var mode = editTool.mode;
            var modeString = mode.ToString();
            var buttonText = CommitBtn.GetComponentInChildren<Text>();
            if(buttonText != null)
            {
                if(modeString.IndexOf("Edit")>= 0)
                {
                    buttonText.text = "EDIT";
                }
                else
                {
                    buttonText.text = "CREATE";
                }
            }
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Compares the trimmed input with each entry's value and loads the element for the first
        /// matching key. No match, or no data set, leaves the current element as it was.
        /// </summary>
        public void OnClickLoad()
        {
            var id = ElemID.text.Trim();
            var set = dmElementDataSet.Get().lazyData();
            if (set == null) return;
            foreach (var elem in set.elemset)
            {
                if (elem.Value == id)
                {
                    elem_ = dmElementDataSet.Get().Find(elem.Key);
                    UpdateSpec();
                    break;
                }
            }
        }

        public void OnClickUpdate()
        {
            UpdateSpec();
        }

        /// <summary>
        /// An unparsable level falls back to 1, but a typed 0 or negative number is kept. Maten is
        /// read from the level table only for Daemon elements that have one; otherwise it stays 0.
        /// </summary>
        private void UpdateSpec()
        {
            int level = 0;
            if(!int.TryParse(Level.text, out level))
            {
                level = 1;
            }

            ElemType.text = ElemTypeToJapanease(elem_.type);
            ElemName.text = elem_.name;
            var maxHp = 0;
            int maten = 0;
            if (elem_.type == dmElementData.ElementType.Daemon)
            {
                if (elem_.daemon.maten != null)
                {
                    maten = elem_.daemon.maten.findMaten(level);
                }
            }
            chara = dmCharacter.Create(0,elem_.no,0,level,level,0,0,maten);
            // The stat fields only display the built character's values; numbers typed into Hp or
            // Atk are not read here.
            hp = chara.maxHp;
            atk = chara.atk;
            Hp.text = hp.ToString();
            Atk.text = atk.ToString();
            Maten.text = maten.ToString();
            CalcDps();
        }


        /// <summary>
        /// Types without a case fall through to the final fallback label.
        /// </summary>
        private string ElemTypeToJapanease(dmElementData.ElementType type)
        {
            switch (type)
            {
                case dmElementData.ElementType.Daemon: return "魔人";
                case dmElementData.ElementType.Circle: return "魔法陣";
                case dmElementData.ElementType.Enemy: return "敵";
                case dmElementData.ElementType.Gate: return "魔王の扉";
                case dmElementData.ElementType.Gimmick: return "ギミック";
                case dmElementData.ElementType.Monster: return "モンスター";
                case dmElementData.ElementType.Obstacle: return "障害物";
            }
            return "不明";
        }

        /// <summary>
        /// Example: atk 30 with period 1.5 and speed 0.5 gives 30 / 2.0 = 15, shown as 15.000; N3
        /// also adds group separators per the current culture. A zero sum gives Infinity or NaN
        /// under float division rather than an exception.
        /// </summary>
        private void CalcDps()
        {
            var dps = atk * 1.0f / (elem_.attackData.period + elem_.attackData.speed);
            Dps.text = dps.ToString("N3");
        }

    }
}
