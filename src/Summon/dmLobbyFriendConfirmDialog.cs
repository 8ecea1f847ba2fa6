/*
 * Confirms a friend-point summon and exposes the user's answer through done and ok for a caller
 * that polls them. Setup first asks the controller whether the summon can run. On failure it
 * leaves this object inactive, opens a message dialog or the card-limit dialog, and sets done with
 * ok false when that dialog closes. On success it activates itself, fills in the cost and point
 * balance, and wires Apply and Cancel to set the flags. Close plays the closing animation if the
 * object is visible, then runs the callback and destroys the object.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Summon {

    public class dmLobbyFriendConfirmDialog : MonoBehaviour, dmLobby.ConfirmDialog {
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI BeforePointText;
        public TextMeshProUGUI AfterPointText;
        public TextMeshProUGUI PinNoteDayOnce;
        public Button ApplyButton;
        public Button CancelButton;

        public dmCardLimitOverDialog CardLimitOverDialogPrefab;

        private bool done_;
        private bool ok_;

        public bool done { get { return done_; }}
        public bool ok { get { return ok_; }}

        public void Setup(dmSummonController controller, dmSummonData summon, dmSummonData.ButtonData button) {
            
            dmConfirmDialog confirm = null;

            SummonFailure failure = SummonFailure.None;
            // Each listed failure opens its own dialog and returns before this object is
            // activated. A failure value that is not listed leaves the switch and continues to the
            // confirmation below.
            if(!controller.CanSummon(summon, button, out failure)) {
                switch(failure) {
                case SummonFailure.ItemShortage: {
                    // If the item number has no entry in the item data set, the message uses a
                    // generic item word instead of a name.
                    dmItemData itemData = dmItemDataSet.Get().Find(button.item.no);
                    string itemName = itemData == null ? "アイテム" : itemData.name; 
                    confirm = dmConfirmDialog.Create(itemName + "が不足しています。", "閉じる", false, true);
                    confirm.OnClose.AddListener((r) => {
                        done_ = true;
                        ok_ = false;
                    });
                    return;
                }    

                case SummonFailure.OnlyOnceDay: {
                    confirm = dmConfirmDialog.Create("本日の1日1回召喚は実行済みです。\\n24時を過ぎると、再び召喚できます。", "閉じる", false, true);
                    confirm.OnClose.AddListener((r) => {
                        done_ = true;
                        ok_ = false;
                    });
                    return;
                }    
                    
                case SummonFailure.OnlyOnce: {
                    confirm = dmConfirmDialog.Create("召喚回数制限を超えているため召喚できません。", "閉じる", false, true);
                    confirm.OnClose.AddListener((r) => {
                        done_ = true;
                        ok_ = false;
                    });
                    return;
                }

                case SummonFailure.PayStoneShortage:
                case SummonFailure.StoneShortage: {
                    confirm = dmConfirmDialog.Create("不明のエラーです", "閉じる", false, true);
                    confirm.OnClose.AddListener((r) => {
                        done_ = true;
                        ok_ = false;
                    });
                    return;
                }
                
                case SummonFailure.CardLimit: {
                    // The card-limit dialog is parented under the RectTransform of the scene
                    // object named Canvas, and its setup receives the controller's expand value.
                    var dialog = UnityEngine.Object.Instantiate(CardLimitOverDialogPrefab, UnityEngine.GameObject.Find("Canvas").GetComponent<RectTransform>());
                    dialog.Setup(controller.expand);
                    dialog.onClose.AddListener((sceneChange) => {
                       done_  = true;
                       ok_ = false;
                    });
                    return;
                }
                }
            }

            this.gameObject.SetActive(true);

            // after starts equal to the balance, so a free summon shows the same number twice.
            // With an item cost it drops by button.item.number; for example, a balance of 500 and
            // a cost of 200 gives 300.
            int point = dmPlayer.Instance.point.friend;
            int after = point;

            if(button.item != null) {
                TitleText.text = string.Format("フレンドポイントを{0}pt消費して\n{1}回召喚を行います", button.item.number, button.number);
                after = point - button.item.number;
            } else {
                TitleText.text = string.Format("無償で{0}回召喚を行います", button.number);
            }

            BeforePointText.text = point.ToString();
            AfterPointText.text = after.ToString();

            // Listeners are cleared first so that calling Setup again does not stack duplicate
            // handlers on the same buttons.
            ApplyButton.onClick.RemoveAllListeners();
            ApplyButton.onClick.AddListener(OnClickApply);

            CancelButton.onClick.RemoveAllListeners();
            CancelButton.onClick.AddListener(OnClickCancel);
        }

        public void Close(Action call) {
            // In the failure paths this object was never activated, so the callback runs and the
            // object is destroyed at once, with no animation wait.
            if(this.gameObject.activeSelf) {
                StartCoroutine(CloseRoutine(call));
            } else {
                if (call != null) {
                    call();
                }
                GameObject.Destroy(this.gameObject);
            }
        }

        private IEnumerator CloseRoutine(Action call) {
            // Without an Animator nothing is yielded, so the callback and destroy run inside the
            // StartCoroutine call itself.
            Animator anim = this.GetComponent<Animator>();
            if(anim != null) {
                anim.SetTrigger("window_close");
                yield return new WaitForSeconds(0.5f);
            }
            
            if (call != null) {
                call();
            }
            GameObject.Destroy(this.gameObject);
        }

        /// <summary>
        /// Apply and Cancel only set the flags; neither one closes the dialog.
        /// </summary>
        private void OnClickApply() {
            done_ = true;
            ok_ = true;
        }

        private void OnClickCancel() {
            done_ = true;
            ok_ = false;
        }

   }
}
