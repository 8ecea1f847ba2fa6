/*
 * Shows a quest's first-clear rewards. An empty list shows nothing, and a single reward shows one
 * item. Several rewards loop: each is held for 3 seconds, then cross-faded to the next over 1
 * second, with a counter such as 2 of 5. Setup can come before or after Start, because Update runs
 * Initialize on the first frame that has data. The two item views swap roles after each fade, so
 * between fades Item1 is the visible one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace Ready
{
    public class dmQuestFirstClearFee : MonoBehaviour
    {
        public dmItemMaterialSmall Item1; //init:前面, fade:前面, solo:1つだけ
        public dmItemMaterialSmall Item2; //init:使われない, fade:背面:, solo:非表示
        public TextMeshProUGUI NumText;

        private const float WaitSecond = 3f;
        private const float FadeSecond = 1f;

        //アニメーション用にCanvasGroupをキャッシュしておく
        private CanvasGroup Item1CanvasGroup;
        private CanvasGroup Item2CanvasGroup;

        private dmQuestData.dmFirstClearData fee_;
        private dmItemFrameResource frame_;

        /// <summary>
        /// Init and Solo do nothing in Update; only Wait, FadeInit and FadeExec move the loop
        /// forward.
        /// </summary>
        private State state_;
        private AnimationCurve curve_;
        private float start_;
        /// <summary>
        /// Index in fees of the item now in front.
        /// </summary>
        private int index_;
        /// <summary>
        /// Cleared by Setup so that new data is shown from the next frame on.
        /// </summary>
        private bool initialize_;

        private enum State
        {
            Init,
            Solo,
            Wait,
            FadeInit,
            FadeExec,
        }

        public void Setup(dmQuestData.dmFirstClearData fee, dmItemFrameResource frame)
        {
            fee_ = fee;
            frame_ = frame;
            initialize_ = false;
        }

        private void Start()
        {
            // A CanvasGroup is added when the item has none, because the fade works through its
            // alpha.
            Item1CanvasGroup = Item1.GetComponent<CanvasGroup>();
            if (Item1CanvasGroup == null) Item1CanvasGroup = Item1.gameObject.AddComponent<CanvasGroup>();
            Item2CanvasGroup = Item2.GetComponent<CanvasGroup>();
            if (Item2CanvasGroup == null) Item2CanvasGroup = Item2.gameObject.AddComponent<CanvasGroup>();
        }

        private void Update()
        {
            if (!initialize_ && fee_ != null)
            {
                Initialize();
            }

            switch (state_)
            {
                case State.Wait:
                    ExecWait();
                    break;
                case State.FadeInit:
                    ExecFateInit();
                    break;
                case State.FadeExec:
                    ExecFade();
                    break;
            }
        }

        private void Initialize()
        {
            initialize_ = true;

            if (fee_.fees.Count == 0)
            {
                state_ = State.Init;
                Item1.gameObject.SetActive(false);
                Item2.gameObject.SetActive(false);
                NumText.gameObject.SetActive(false);
            }
            else
            if (fee_.fees.Count == 1)
            {
                InitializeSolo();
            }
            else
            {
                //先頭2つだけセットしておこう
                Item1.Setup(fee_.fees[0], frame_, false, fee_.clearFlag, true);
                Item2.Setup(fee_.fees[1], frame_, false, fee_.clearFlag, true);

                //フェードに使う
                Item1CanvasGroup.alpha = 1f;
                Item2CanvasGroup.alpha = 0f;

                //先頭の表示
                NumText.text = string.Format("{0} of {1}", 1, fee_.fees.Count);

                //Image設定は重くだらしないので最後にロードしておく
                if (fee_.fees.Count > 2)
                {
                    StartCoroutine(LoadItemIconImage());
                }

                state_ = State.Wait;
                start_ = Time.time;
                index_ = 0;
            }
        }

        private void InitializeSolo()
        {
            state_ = State.Solo;
            Item1.Setup(fee_.fees[0], frame_, false, fee_.clearFlag, true);
            Item2.gameObject.SetActive(false);
            NumText.gameObject.SetActive(false);
        }

        private IEnumerator LoadItemIconImage()
        {
            for (int i = 2; i < fee_.fees.Count; i++)
            {
                dmRewardData reward = fee_.fees[i];
                yield return reward.resource.Load();
            }

        }

        private void ExecWait()
        {
            float now = Time.time;
            if (now > (start_ + WaitSecond))
            {
                state_ = State.FadeInit;
            }
        }

        private void ExecFateInit()
        {
            // Wraps around: with 3 fees and index 2, next is 0.
            int next = (index_ + 1) % fee_.fees.Count;
            state_ = State.FadeExec;
            start_ = Time.time;
            // The curve goes from alpha 1 at start_ to 0 one second later. It is keyed on absolute
            // time, so ExecFade can evaluate it at Time.time directly.
            curve_ = AnimationCurve.Linear(start_, 1f, start_ + FadeSecond, 0f);

            //消える前面のところを置き換え
            Item2.Setup(fee_.fees[next], frame_, false, fee_.clearFlag, true);
        }

        private void ExecFade()
        {
            float now = Time.time;
            if (now < start_ + FadeSecond)
            {
                // Halfway through, the front and back items are both at 0.5 alpha.
                float ratio = curve_.Evaluate(now);
                Item1CanvasGroup.alpha = ratio;
                Item2CanvasGroup.alpha = 1f - ratio;
            }
            else
            {
                // Swapping the references makes the item that faded in the new front. The
                // faded-out one becomes the back, to be set up again by the next FadeInit.
                dmItemMaterialSmall TmpItem = Item2;
                Item2 = Item1;
                Item1 = TmpItem;

                CanvasGroup TmpCanvasGroup = Item2CanvasGroup;
                Item2CanvasGroup = Item1CanvasGroup;
                Item1CanvasGroup = TmpCanvasGroup;

                state_ = State.Wait;
                start_ = now;
                // The counter wraps: with 3 fees, index 2 goes back to 0 and the text reads 1 of
                // 3.
                if (++index_ >= fee_.fees.Count) index_ = 0;
                NumText.text = string.Format("{0} of {1}", (index_ + 1), fee_.fees.Count);
            }
        }
    }
}
