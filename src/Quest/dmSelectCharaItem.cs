/*
 * Shows one character in the edit tool's pick list, colors its background on hover and selection,
 * and reports clicks back to the edit tool. The edit tool tracks which item is selected and calls
 * OnSelectItem and OnNormalItem.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Quest
{
    public class dmSelectCharaItem : MonoBehaviour, IPointerClickHandler,IPointerEnterHandler,IPointerExitHandler
    {
        public dmEditTool editTool;
        public dmQuestChara chara;
        public Text body;

        private Image background;
        private bool initialized;
        /// <summary>
        /// Normal and Active share one color and differ only in alpha, so a row that is neither
        /// selected nor hovered has a transparent background; Select swaps the red and blue parts.
        /// </summary>
        private static Color NormalColor = new Color(1.0f,0.7529412f,0.6877687f,0.0f);
        private static Color ActiveColor = new Color(1.0f, 0.7529412f, 0.6877687f, 1.0f);
        private static Color SelectColor = new Color(0.6877687f, 0.7529412f, 1.0f, 1.0f);

        // Use this for initialization
        void Start()
        {
            background = GetComponent<Image>();
        }

        // Update is called once per frame
        void Update()
        {
            // The edit tool assigns chara right after instantiating the item, so Update fills the
            // label once chara is set.
            if (!initialized && chara != null)
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            // Example: id 12, name A, level 3, hp 40 of 50 and atk 7 give "12:A LV:3, HP:40/50,
            // ATK:7".
            body.text = string.Format("{0}:{1} LV:{2}, HP:{3}/{4}, ATK:{5}", chara.spec.id, chara.charaName, chara.chara.level, chara.hp,chara.maxHp, chara.chara.atk);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            dmDebug.Log("ENTER");
            background.color = ActiveColor;
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            dmDebug.Log("EXIT");
            // Only a hover color is reverted, so a selected row keeps its selection color after
            // the pointer leaves.
            if (background.color == ActiveColor)
            { 
                background.color = NormalColor;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            editTool.OnClickSelectQuestChara(this);
        }

        public void OnSelectItem()
        {
            background.color = SelectColor;
        }

        public void OnNormalItem()
        {
            background.color = NormalColor;
        }
    }
}
