/*
 * Shows one challenge row on the result screen and plays a one-time clear effect for a challenge
 * cleared in this run. SetData records whether the challenge was cleared earlier or just now, and
 * the next Update fills in the text and, for an earlier clear, shows the clear mark at once
 * without an effect. The effect is toggled through SetSpriteStudioEffect, which delays hiding by
 * 0.2 seconds; once the animation ends, the mark switches to ClearSprite and further toggles are
 * ignored.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest {
    public class dmResult1Challenge : MonoBehaviour {

        public TextMeshProUGUI ExplainText;
        public GameObject ExplainBg;
        public GameObject ClearEffect;
        public Image UnClearImage;
        public Sprite ClearSprite;


        private dmResult1Dialog.ChallengeData data_;
        private bool initialized_;
        private bool clearAlredy_;
        private bool clearNow_;

        //エフェクト制御用
        private bool invisible_;

        // スプライトスタジオエフェクトを使い終わったらtrueにする
        private bool animedone_;

        // Visibleの解除予約に使う
        private Coroutine InvisibleRoutine_;


        public dmResult1Dialog.ChallengeData data
        {
            get { return data_; }
        }

        public bool clear
        {
            get { return this.clearAlredy || this.clearNow; }
        }

        public bool clearAlredy
        {
            get { return clearAlredy_; }
        }

        public bool clearNow
        {
            get { return clearNow_; }
        }

        public void SetClearEffectVisible()
        {
            // Only a challenge cleared in this run plays the sound and shows the effect.
            if (!clearNow)
            {
                return;
            }

            dmQuest.Instance.winSe.PlayChallenge();
            ExecSetSpriteStudioEffect(true);
        }

        public void SetData(dmResult1Dialog.ChallengeData data,
                bool clearFlag, bool firstClearFlag)
        {
            data_ = data;
            // A first clear counts only as clearNow: clearFlag and firstClearFlag both true give
            // already false and now true, clearFlag alone gives already true, and neither flag
            // makes the row invisible_.
            clearAlredy_ = firstClearFlag ? false : clearFlag;
            clearNow_ = firstClearFlag;
            invisible_ = !(clearAlredy_ || clearNow_);
            initialized_ = false;
        }

        void Start()
        {
            //スプライトスタジオを有効にしておくと、destroyしたときにExceptionが入るので
            ClearEffect.SetActive(false);
        }

        void Update()
        {
            if (!initialized_ && data_ != null)
            {
                Initialize();
            }
        }

        void Initialize()
        {
            ExplainText.text = data.challenge.formattedExplain;

            if (clearAlredy)
            {
                UnClearImage.sprite = ClearSprite;
                // Marking the animation done keeps the clear effect from ever playing for a
                // challenge cleared earlier.
                animedone_ = true;
            }

            initialized_ = true;
        }


        // 見えなくする場合、0.2秒待ってから呼び出しとします
        public void SetSpriteStudioEffect(bool visible)
        {
            if (!initialized_)
            {
                return;
            }
            if (invisible_)
            {
                return;
            }
            if (animedone_)
            {
                return;
            }

            if (!clearAlredy && !clearNow)
            {
                return;
            }

            // Any pending delayed hide is cancelled first, so a show request arriving within 0.2
            // seconds of a hide keeps the effect visible.
            if (InvisibleRoutine_ != null)
            {
                StopCoroutine(InvisibleRoutine_);
                InvisibleRoutine_ = null;
            }
            if (visible)
            {
                ExecSetSpriteStudioEffect(true);
                return;
            }
            else
            {
                InvisibleRoutine_ = StartCoroutine(InvisibleSpriteStudioEffect());
                return;
            }
        }

        private IEnumerator<YieldInstruction> InvisibleSpriteStudioEffect()
        {
            yield return new WaitForSeconds(0.2f);
            ExecSetSpriteStudioEffect(false);
            yield break;
        }

        private void ExecSetSpriteStudioEffect(bool visible)
        {
            if (animedone_)
            {
                return;
            }


            // An inactive effect is activated only in order to show it; a hide request on an
            // inactive effect does nothing.
            if (!ClearEffect.activeSelf)
            {
                if (!visible)
                {
                    return;
                }
                ClearEffect.SetActive(true);
            }

            Script_SpriteStudio_Root component =
                    ClearEffect.GetComponentInChildren<
                    Script_SpriteStudio_Root>();

            if (component != null)
            {
                // Showing also registers AnimEnd for the end of playback, which swaps in the clear
                // sprite and sets animedone_ so that later toggles are ignored.
                component.HideSetForce(0, !visible, true);
                if (visible)
                {
                    component.FunctionPlayEnd = AnimEnd;
                }
            }
        }
        
        private bool AnimEnd(Script_SpriteStudio_Root InstanceRoot,
                GameObject ObjectControl)
        {
            UnClearImage.sprite = ClearSprite;
            animedone_ = true;
            return false;
        }

        public void SetInvisible()
        {
            // Hides the whole row and sets invisible_, so later SetSpriteStudioEffect calls return
            // early.
            ClearEffect.SetActive(false);
            ExplainText.gameObject.SetActive(false);
            ExplainBg.SetActive(false);
            UnClearImage.gameObject.SetActive(false);
            invisible_ = true;
        }
    }
}
