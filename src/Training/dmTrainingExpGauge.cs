/*
 * Draws an experience bar from two images: GaugeExp shows current experience and GaugeGet shows
 * the gained amount, whose integer part counts the levels passed. Set with two values jumps
 * straight to them. Set with a duration animates from the current ratios, plays a looping sound,
 * and runs per-frame and per-level callbacks. Both overloads cancel any running animation. Ratios
 * set before Start are kept and applied once Start fetches the transforms.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Training {
    public class dmTrainingExpGauge : MonoBehaviour {
        public Image GaugeExp = null;
        public Image GaugeGet = null;
        private RectTransform gaugeExpTransform = null;
        private RectTransform gaugeGetTransform = null;
        private Coroutine animRoutine = null;

        [SerializeField]
        private float Width = 500f;
        [SerializeField]
        private float Height = 14f;
        /// <summary>
        /// Current ratios; animations start from them, and Set stores them even before Start.
        /// </summary>
        public float ExpRatio = 1f;
        public float GetRatio = 1f;
        private bool gaugeExpEnable = true;

        private dmAudioResourceData gaugeSe = new dmAudioResourceData("se/", "strength_guage.bundle", "strength_guage.wav" );
        private AudioSource audioSource = null;

        public void TEST( int exp ) {
            Set( 0.3f, exp / 100f, 2f, null, null, null );
        }
        public void Set( float exp, float get, float time, System.Action<int, float> framecall, System.Action<int> call, System.Action endcall ) {
            if( this.animRoutine != null ) {
                StopCoroutine( animRoutine );
                StopGaugeSe();
            }
            // The new animation starts from whatever ratios the cancelled one last reached.
            animRoutine = StartCoroutine( RunUpdate( exp, get, time, framecall, call, endcall ) );
        }
        public void Set( float exp, float get ) {
            if( this.animRoutine != null ) {
                StopCoroutine( animRoutine );
                StopGaugeSe();
                this.animRoutine = null;
            }
            UpdateRatio( exp, get );
        }
        // Start is called before the first frame update
        void Start() {
            gaugeExpTransform = GaugeExp.GetComponent<RectTransform>();
            gaugeGetTransform = GaugeGet.GetComponent<RectTransform>();
            UpdateRatio( ExpRatio, GetRatio );
        }
        private void OnDestroy() {
            if( this.audioSource != null && this.audioSource.isPlaying ) {
                this.audioSource.Stop();
                this.audioSource = null;
            }
        }

        IEnumerator RunUpdate( float exp, float get, float time, System.Action<int, float> framecall, System.Action<int> call, System.Action endcall ) {
            yield return this.gaugeSe.Load();
            this.audioSource = dmSe.Instance.GetFreeAudioSource();
            if( this.gaugeSe.clip != null && this.audioSource != null ) {
                this.audioSource.clip = this.gaugeSe.clip;
                this.audioSource.loop = true;
                this.audioSource.Play();
            }
            float now = Time.time;
            float last = now + time;
            // lv tracks the integer part of the get ratio, meaning the levels passed so far.
            int lv = Mathf.FloorToInt( GetRatio );
            float ratio = GetRatio;
            AnimationCurve expcurve = AnimationCurve.Linear( now, this.ExpRatio, last, exp );
            AnimationCurve getcurve = AnimationCurve.Linear( now, this.GetRatio, last, get );
            while( Time.time < last ) {
                now = Time.time;
                ratio = getcurve.Evaluate( now );
                UpdateRatio( expcurve.Evaluate( now ), ratio );
                // call fires when the ratio reaches a new integer: animating 0.3 to 2.3 calls it
                // with 1 and then 2, but a frame that jumps past two integers calls it only once,
                // with the higher one.
                if( lv < Mathf.FloorToInt( ratio ) ) {
                    lv = Mathf.FloorToInt( ratio );
                    call?.Invoke( lv );
                }
                // framecall receives the level count and the fraction into the current level.
                framecall?.Invoke( lv, ratio - lv );
                yield return null;
            }

            StopGaugeSe();

            endcall?.Invoke();
            // Snaps to the exact targets, because the last loop frame stops short of the end time.
            UpdateRatio( exp, get );
        }

        private void StopGaugeSe() {
            // The source is released only when a clip was loaded; otherwise audioSource stays set.
            if( this.gaugeSe.clip != null && this.audioSource != null ) {
                this.audioSource.Stop();
                this.audioSource.loop = false;
                this.audioSource.clip = null;
                this.audioSource = null;
            }
        }

        void UpdateRatio( float exp, float get ) {
            this.ExpRatio = exp;
            this.GetRatio = get;
            if( gaugeExpTransform == null || gaugeGetTransform == null ) {
                return; // not start yet
            }
            float drawRatio = get;
            // From 1 upward only the fractional part is drawn and the exp bar is hidden: 2.3 draws
            // 0.3, while exactly 2.0 stops at 1.0 and draws a full bar.
            if( get >= 1f ) {
                while( drawRatio > 1f ) {
                    drawRatio -= 1f;
                }
                if( gaugeExpEnable ) {
                    GaugeExp.gameObject.SetActive( false );
                }
                gaugeExpEnable = false;
            } else {
                if( !gaugeExpEnable ) {
                    GaugeExp.gameObject.SetActive( true );
                }
                gaugeExpEnable = true;
                // Width scales linearly with the ratio: with Width 500, a ratio of 0.4 gives 200.
                gaugeExpTransform.sizeDelta = new Vector2( CalcWidth( ExpRatio ), Height );
            }
            gaugeGetTransform.sizeDelta = new Vector2( CalcWidth( drawRatio ), Height );
        }

        float CalcWidth( float ratio ) {
            return Width * ratio;
        }
    }
}
