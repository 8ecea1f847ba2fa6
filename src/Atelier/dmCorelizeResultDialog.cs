/*
 * Shows how many cores a set of characters produced. Setup turns the characters into one text line
 * per base element name with its count, listed by rarity from highest to lowest. Both buttons only
 * set the done flag, which the owner polls and then answers by calling Close. Close plays the
 * close animation when an Animator is present and destroys the dialog.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Atelier
{
    public class dmCorelizeResultDialog : MonoBehaviour
    {
        public TextMeshProUGUI ResultText;
        public UnityEngine.UI.Button ApplyButton;
        public UnityEngine.UI.Button ClickTarget;

        bool done_ = false;
        public bool done
        {
            get { return done_; }
        }

        public void Setup(IEnumerable<dmCharacter> charas)
        {
            // Must run before the dialog is shown; the text is built once here and never
            // refreshed.
            ResultText.text = GetCorelizeResultMessage(charas);
        }
        public void Close()
        {
            // アニメーション
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetTrigger("window_close");
                // The 0.3 second delay lets the close animation play before the object is removed.
                Destroy(gameObject, 0.3f);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        // Use this for initialization
        void Start()
        {
            ApplyButton.onClick.AddListener(OnClick);
            ClickTarget.onClick.AddListener(OnClick);
        }
        public void OnClick()
        {
            done_ = true;
        }

        string GetCorelizeResultMessage(IEnumerable<dmCharacter> charas)
        {
            // One dictionary per rarity, so rarity must be 0 to 6; a value outside that range
            // indexes past the array and throws.
            var table = new Dictionary<string, int>[7];
            for (int i = 0; i < table.Length; ++i)
            {
                table[i] = new Dictionary<string, int>();
            }
            foreach (var chara in charas)
            {
                // Characters whose base element number has no entry in the element data set are
                // skipped and not counted.
                int no = chara.baseElementNo;
                var el = dmElementDataSet.Get().Find(no);
                if (el == null)
                    continue;

                // Counts by element name within its rarity, so two characters of the same rarity-5
                // element give one line with count 2.
                if (table[el.rarity].ContainsKey(el.name))
                {
                    table[el.rarity][el.name] += 1;
                }
                else
                {
                    table[el.rarity].Add(el.name, 1);
                }
            }

            var answer = string.Empty;
            // Walks rarities from 6 down to 0 so the rarest cores are listed first; an empty input
            // yields an empty string.
            for (int i = 6; i >= 0; --i)
            {
                foreach (var d in table[i])
                {
                    answer += d.Key + "の邪核：" + d.Value + "個\n";
                }
            }
            return answer;
        }
    }
}
