/*
 * Shows the outcome of a sale. Setup fills in the count, the gained amount, the player's current
 * total and the per-rarity mana stones. Either of two buttons sets done, which the caller polls
 * before calling Close.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Api;

namespace Atelier {
    /* 売却結果ダイアログ */
    public class dmSellResultDialog : MonoBehaviour {
        [SerializeField] private TextMeshProUGUI SellCountText;
        [SerializeField] private TextMeshProUGUI TotalCountText;
        [SerializeField] private TextMeshProUGUI GetMasoText;
        [SerializeField] private TextMeshProUGUI TotalMasoText;
        [SerializeField] private TextMeshProUGUI[] ManaStones;
        [SerializeField] private Button ApplyButton;
        [SerializeField] private Button ClickTarget;

        private bool done_;

        public void Setup(int sellcount, int getmaso, int[] manastones) {
            this.TotalCountText.text = 999.ToString();
            this.SellCountText.text = sellcount.ToString();
            this.GetMasoText.text = getmaso.ToString("#,0");
            // Read from the player when Setup runs; SellRoutine calls it after the sell call has
            // been awaited.
            this.TotalMasoText.text = dmPlayer.Instance.point.maso.ToString("#,0");

            // Slots past the end of the given array are blanked, and values beyond the slot count
            // are not shown.
            for (int i = 0; i < this.ManaStones.Length; ++i) {
                if (i < manastones.Length) {
                    this.ManaStones[i].text = "x" + manastones[i].ToString();
                } else {
                    this.ManaStones[i].text = string.Empty;
                }
            }
        }


        public bool done {
            get { return done_; }
        }

        /// <summary>
        /// With an Animator it plays the close trigger and destroys the object 0.3 seconds later;
        /// without one it destroys it at once.
        /// </summary>
        public void Close() {
            var anim = this.GetComponent<Animator>();
            if (anim != null) {
                anim.SetTrigger("window_close");
                Destroy(this.gameObject, 0.3f);
            } else {
                Destroy(this.gameObject);
            }
        }

        private void Start() {
            ApplyButton.onClick.AddListener(this.OnClick);
            ClickTarget.onClick.AddListener(this.OnClick);
        }

        private void OnClick() {
            this.done_ = true;
        }
    }
}
