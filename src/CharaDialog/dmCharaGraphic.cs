/*
 * A tappable character picture run as a state machine. Setup loads and shows the card, plays the
 * entrance animation and enables taps once it has finished. When the state reaches Card, Update
 * starts loading the illustration in the background. The first tap switches to the illustration
 * once it has loaded. The second tap restores the card and plays the animation again, and when the
 * animator reaches "wait", Update clears both sprites and hides the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CharaDialog {
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(Animator))]
    public class dmCharaGraphic : MonoBehaviour {
        /// <summary>
        /// The states advance Init, Loading, Card, Illust, Closing, Done; Done is also the state
        /// before any Setup.
        /// </summary>
        public enum State {
            Init,
            Loading,
            Card,
            Illust,
            Closing,
            Done,
        }

        public class GraphicData {
            private dmResourceData resource;
            private Sprite sprite;

            public GraphicData(string prefix, string bundle, string path) {
                this.resource = new dmResourceData(prefix, bundle, path);
            }

            /// <summary>
            /// Builds a sprite covering the whole texture with its pivot at the bottom-left; if no
            /// texture is found, the sprite stays null and loaded stays false.
            /// </summary>
            public IEnumerator Load(Image image = null) {
                yield return this.resource.Load();
                var texture = dmBundleManager.Get().GetAsset<Texture2D>(this.resource);
                if (texture != null) {
                    this.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                }
            }

            /// <summary>
            /// Draw leaves the image's current sprite unchanged when nothing has loaded.
            /// </summary>
            public void Draw(Image image) {
                if (this.sprite != null) {
                    image.sprite = this.sprite;
                }
            }

            public void ClearObject() {
                this.sprite = null;
            }

            public bool loaded {
                get { return this.sprite != null; }
            }
        }

        private Image charaimage;
        private Animator charaanim;
        private Button charabutton;
        private GraphicData card_;
        private GraphicData illust_;
        private State state_ = State.Done;
        private bool illustLoading_;

        public GraphicData card {
            get { return this.card_; }
        }

        public GraphicData illust {
            get { return this.illust_; }
        }

        public State state {
            get { return this.state_; }
        }

        /// <summary>
        /// The coroutine runs on the window because this object is only activated partway through
        /// it.
        /// </summary>
        public void Setup(dmCharaWindow window, dmCharacter chara, int maten) {
            this.state_ = State.Init;
            this.illustLoading_ = false;
            window.StartCoroutine(this.Setup(chara, maten));
        }

        private IEnumerator Setup(dmCharacter chara, int maten) {
            this.state_ = State.Loading;
            // Both resources are described here, but only the card is loaded now; the illustration
            // loads once Update sees the Card state.
            this.illust_ = new GraphicData("chara/", chara.illust_bundle_path_with_maten(maten), chara.illust_asset_path_with_maten(maten));
            this.card_ = new GraphicData("chara/", chara.card_bundle_path_with_maten(maten), chara.card_asset_path_with_maten(maten));
            yield return card_.Load();
            this.card.Draw(this.charaimage);

            this.gameObject.SetActive(true);
            this.charaanim.SetTrigger("trigger");
            // Waits until layer 0's current state has played through once, with normalizedTime at
            // 1.
            while (this.charaanim.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f) {
                yield return null;
            }
            this.state_ = State.Card;
            this.charabutton.interactable = true;
        }

        private void Awake() {
            this.charaimage = this.GetComponent<Image>();
            this.charaanim = this.GetComponent<Animator>();
            this.charabutton = this.GetComponent<Button>();
            this.charabutton.onClick.AddListener(this.OnClick);
            // Taps stay disabled until the entrance animation in Setup has finished.
            this.charabutton.interactable = false;
        }

        private void Update() {
            // illustLoading_ makes the illustration load start only once per Setup.
            if (this.state_ == State.Card && !this.illustLoading_) {
                this.illustLoading_ = true;
                StartCoroutine(this.illust.Load());
            } else if (this.state_ == State.Closing) {
                // Cleanup waits for the animator to reach the "wait" state after the closing
                // trigger.
                if (this.charaanim.GetCurrentAnimatorStateInfo(0).IsName("wait")) {
                    this.state_ = State.Done;
                    this.charaimage.sprite = null;
                    this.card.ClearObject();
                    this.illust.ClearObject();
                    this.gameObject.SetActive(false);
                }
            }
        }

        private void OnClick() {
            if (this.state_ == State.Card) {
                // A tap before the illustration has loaded does nothing, and the card stays shown.
                if (this.illust.loaded) {
                    this.state_ = State.Illust;
                    this.illust.Draw(this.charaimage);
                }
            } else if (this.state_ == State.Illust) {
                this.state_ = State.Closing;
                this.card.Draw(this.charaimage);
                this.charaanim.SetTrigger("trigger");
            }
        }
    }
}
