/*
 * Rebuilds a scrolling list of trigger-target rows by clearing old rows and cloning a hidden
 * template for each target. Each clone is filled through its own Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Quest
{
    public class dmTriggerView : MonoBehaviour
    {
        public ScrollRect ViewRect;
        public RectTransform Contents;
        public dmTriggerViewItem ItemPrefab;

        // Start is called before the first frame update
        void Start()
        {
            ItemPrefab.gameObject.SetActive(false);
        }

        public void Setup(IEnumerable<dmTriggerTarget> items)
        {
            // Index 0 is kept while later rows are destroyed, and the template is hidden again
            // before cloning.
            for (var i = Contents.childCount - 1; i > 0; i--)
            {
                Destroy(Contents.GetChild(i).gameObject);
            }
            ItemPrefab.gameObject.SetActive(false);

            foreach (var item in items)
            {
                var phase = Instantiate(
                    ItemPrefab, Contents);
                phase.Setup(item.trigger, item.genre, item.elem, item.objNo, item.personality, item.optstr, item.optnum);
            }
        }
    }
}
