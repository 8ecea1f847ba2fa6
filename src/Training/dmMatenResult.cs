/*
 * Plays the result of raising a character's maten rank, comparing the character before and after.
 * Start reads both characters from a dmMatenResultSetting, and Initialize fills names, level caps,
 * rank pips and skill panels, colouring the values that changed. A coroutine then loads both
 * portraits, a voice script and a sound effect. It also starts a three-second curve that Update
 * uses to fade the old portrait out and the new one in. After the fade it shows the result
 * animation, plays the sound, enables the commit button and finally plays the voice, which can
 * replace the new portrait through DrawTexture.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;

using TMPro;

namespace Training
{
    public class dmMatenResult : MonoBehaviour
    {
        [SerializeField]
        public GameObject MatenAnim;

        [SerializeField]
        public Image BeforeCharaImage;

        [SerializeField]
        public Image AfterCharaImage;

        [SerializeField]
        public Image AfterCharaEffectImage;

        [SerializeField]
        public Image NameImage;
        public Sprite NormalMatenNameSprite;
        public Sprite LastMatenNameSprite;

        [SerializeField]
        public TextMeshProUGUI NameText;

        [SerializeField]
        public TextMeshProUGUI BeforeMaxLevelText;

        [SerializeField]
        public TextMeshProUGUI AfterMaxLevelText;

        [SerializeField]
        public List<Image> MatenImage;

        [SerializeField]
        public Sprite MatenOnSprite;

        [SerializeField]
        public Sprite MatenOffSprite;

        [SerializeField]
        public dmMatenChara.SkillBox ActiveSkill;

        [SerializeField]
        public dmMatenChara.SkillBox PassiveSkill;

        [SerializeField]
        public Animator CharaAnimator;

        [SerializeField]
        public Button CommitButton;


        private dmCharacter beforeChara;
        private dmCharacter afterChara;
        /// <summary>
        /// Non-null only during the crossfade; Update checks it to decide whether to fade.
        /// </summary>
        private AnimationCurve curve = null;

        AudioSource audioSource;
        /// <summary>
        /// Length in seconds of both the crossfade curve and the wait before the result animation.
        /// </summary>
        private const float FadeTime = 3.0f;

        public Color NormalColor = Color.white;
        /// <summary>
        /// Highlight for values that differ between before and after (RGB 85, 255, 0).
        /// </summary>
        public Color ChangedColor = new Color(85.0f / 255.0f, 1.0f, 0.0f);


        // Use this for initialization
        void Start()
        {
            dmSe.Get();

            // Voice playback needs an AudioSource on this same object, and its volume is taken
            // from dmVoice.volume once at start.
            this.audioSource = this.GetComponent<AudioSource>();
            audioSource.volume = dmVoice.volume;

            // Kept hidden until the crossfade has finished.
            this.MatenAnim.SetActive(false);

            // If the scene setting is not a dmMatenResultSetting, the cast gives null and
            // Initialize fails on its first line.
            dmMatenResultSetting setting = dmSceneController.Instance.sceneSettting as dmMatenResultSetting;
            Initialize(setting);
        }

        private void Initialize(dmMatenResultSetting setting)
        {
            this.beforeChara = setting.beforeChara;
            this.afterChara = setting.afterChara;

            // The rank that reaches dmParams.MaxMaten gets the final title sprite.
            this.NameImage.sprite = (this.afterChara.maten == dmParams.MaxMaten) ? LastMatenNameSprite : NormalMatenNameSprite;
            this.NameText.text = this.afterChara.name;
            // The name and the level cap are highlighted only when they differ from the before
            // values.
            this.NameText.color = (this.afterChara.name == this.beforeChara.name) ? NormalColor : ChangedColor;

            BeforeMaxLevelText.text = this.beforeChara.maxLevel.ToString();
            AfterMaxLevelText.text = this.afterChara.maxLevel.ToString();
            AfterMaxLevelText.color = (this.beforeChara.maxLevel == this.afterChara.maxLevel) ? NormalColor : ChangedColor;

            for (var i = 0; i < MatenImage.Count; ++i)
            {
                // Lights the first maten pips of the new character: with maten 3, indices 0 to 2
                // are on.
                MatenImage[i].sprite = (i >= this.afterChara.maten) ? MatenOffSprite : MatenOnSprite;
            }

            if (this.afterChara.activeSkill != null)
            {
                ActiveSkill.Set(this.afterChara.activeSkill, true);

                // Highlighting depends only on skill ids. A new or replaced skill is highlighted,
                // while the same skill keeps NormalColor even if its level changed.
                if (this.beforeChara.activeSkill == null ||
                    this.beforeChara.activeSkill.id != this.afterChara.activeSkill.id)
                {
                    ActiveSkill.LevelText.color = ChangedColor;
                }
                else
                {
                    ActiveSkill.LevelText.color = NormalColor;
                }
            }
            else
            {
                ActiveSkill.Reset();
            }

            if (this.afterChara.passiveSkillCount > 0)
            {
                dmPassiveSkillData passiveSkill = this.afterChara.passiveSkill(0);

                PassiveSkill.Set(passiveSkill, true);

                // Only the first passive skill is compared, since it is the only one shown.
                if (this.beforeChara.passiveSkillCount == 0 ||
                    this.beforeChara.passiveSkill(0).id != this.afterChara.passiveSkill(0).id)
                {
                    PassiveSkill.LevelText.color = ChangedColor;
                }
                else
                {
                    PassiveSkill.LevelText.color = NormalColor;
                }
            }
            else
            {
                PassiveSkill.Reset();
            }

            StartCoroutine(LoadCharaImage());
        }

        private IEnumerator LoadCharaImage()
        {
            // The two sprite loads run one after the other. A failed load leaves its local null,
            // and that image stays as it was.
            Sprite beforeSprite = null;
            Sprite afterSprite = null;
            yield return dmBundleManager.Get().LoadSprite("chara/",
                                                            this.beforeChara.graphic_bundle_path("Lau"),
                                                            this.beforeChara.graphic_asset_path("Lau"),
                                                            (s, r, m) =>
            {
                beforeSprite = s;
            });
            yield return dmBundleManager.Get().LoadSprite("chara/",
                                                            this.afterChara.graphic_bundle_path("Lau"),
                                                            this.afterChara.graphic_asset_path("Lau"),
                                                            (s, r, m) =>
            {
                afterSprite = s;
            });
            if (beforeSprite != null)
            {
                this.BeforeCharaImage.sprite = beforeSprite;
                this.BeforeCharaImage.gameObject.SetActive(true);
            }
            if (afterSprite != null)
            {
                this.AfterCharaImage.sprite = afterSprite;
                this.AfterCharaImage.gameObject.SetActive(true);

                this.AfterCharaEffectImage.sprite = afterSprite;
                this.AfterCharaEffectImage.gameObject.SetActive(true);
            }
            
            // load voice
            dmVoiceScriptData voicescript = this.afterChara.voicescript(dmVoiceData.Type.Maten, this.afterChara.maten);
            // Not every rank has a voice; without one, the voice steps are skipped.
            if (voicescript != null)
            {
                yield return voicescript.Load();
            }
            yield return dmSe.Achievement.Load();

            // animation start ---------------------------------
            this.curve = AnimationCurve.Linear(Time.time, 0, Time.time + FadeTime, 1);
            // The curve created above runs from 0 now to 1 at now + FadeTime. Here the old
            // portrait starts fully opaque and the new images fully transparent, and Update takes
            // over from these values.
            this.BeforeCharaImage.color = new Color(
                this.BeforeCharaImage.color.r, this.BeforeCharaImage.color.g, this.BeforeCharaImage.color.b, 1.0f);
            this.AfterCharaImage.color = new Color(
                this.AfterCharaImage.color.r, this.AfterCharaImage.color.g, this.AfterCharaImage.color.b, 0.0f);
            this.AfterCharaEffectImage.color = new Color(
                this.AfterCharaImage.color.r, this.AfterCharaImage.color.g, this.AfterCharaImage.color.b, 0.0f);
            
            // The animator trigger runs alongside the alpha fade driven from Update.
            CharaAnimator.SetTrigger("start");

            // wait for animation of images
            yield return new WaitForSeconds(FadeTime);

            // Shown only after the wait, by which time the crossfade has reached full alpha.
            this.MatenAnim.SetActive(true);

            // play se
            dmSe.Instance.Play(dmSe.Achievement.clip);
            // The commit listener is attached only here, so clicks during loading and fading do
            // nothing.
            CommitButton.onClick.AddListener(OnClick);

            // play voice
            if (voicescript != null)
            {
                // The coroutine ends after the voice finishes. DrawTexture is passed as the
                // callback for textures the voice script delivers.
                yield return voicescript.Play(DrawTexture, this.audioSource);
            }
            // animation end ---------------------------------
        }

        /// <summary>
        /// Wraps the whole texture in a sprite with its pivot at the bottom-left corner and puts it
        /// on both after-images, replacing the loaded portrait.
        /// </summary>
        private void DrawTexture(Texture2D texture)
        {
            Sprite next = Sprite.Create(texture,
                                           new Rect(0, 0, texture.width, texture.height),
                                           Vector2.zero);
            AfterCharaImage.sprite = next;
            AfterCharaEffectImage.sprite = next;
        }

        // Update is called once per frame
        void Update()
        {
            if (this.curve != null)
            {
                // Evaluate holds the last key after the end. At 1.5 seconds a is 0.5, so both
                // portraits are half transparent; once a reaches 1 the curve is dropped and Update
                // does nothing more.
                float a = this.curve.Evaluate(Time.time);
                float b = 1.0f - a;
                this.BeforeCharaImage.color = new Color(
                        this.BeforeCharaImage.color.r, this.BeforeCharaImage.color.g, this.BeforeCharaImage.color.b, b);
                this.AfterCharaImage.color = new Color(
                    this.AfterCharaImage.color.r, this.AfterCharaImage.color.g, this.AfterCharaImage.color.b, a);
                this.AfterCharaEffectImage.color = new Color(
                    this.AfterCharaImage.color.r, this.AfterCharaImage.color.g, this.AfterCharaImage.color.b, a);
                if (a >= 1.0f)
                {
                    this.curve = null;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns to the maten screen with the new character, so the next rank can be checked
        /// straight away.
        /// </summary>
        public void OnClick()
        {
            dmMatenCharaSetting scene = new dmMatenCharaSetting();
            scene.baseChara = this.afterChara;
            dmSceneController.Instance.LoadScene(scene.sceneName, scene);
        }

        /// <summary>
        /// Builds a character one rank higher than baseChara. The level cap comes from
        /// CalcBaseLimitLevelFromRarity for the next rank and the element from that rank's maten
        /// entry, while level, exp, coefficients, flags, name, skill levels and welcome date are
        /// copied. It indexes matens at maten + 1 without checking, so that entry must exist.
        /// </summary>
        private dmCharacter DummyMaten(dmCharacter baseChara)
        {
            int nextMatenRank = baseChara.maten + 1;
            int limit = dmElementData.CalcBaseLimitLevelFromRarity(baseChara.elem.type, baseChara.elem.baseRarity, nextMatenRank);
            int elementNo = baseChara.elem.daemon.maten.matens[nextMatenRank].elementNo;
            dmCharacter chara = dmCharacter.Create(baseChara.characterNo, elementNo, baseChara.exp,
                                             baseChara.level, limit, baseChara.hpCoef, baseChara.atkCoef, 
                                             nextMatenRank, baseChara.favFlag, baseChara.lockFlag, baseChara.newFlag);
            chara.SetName(baseChara.name);
            chara.SetupSkillLevel(baseChara.activeSkill, baseChara.passiveSkills);
            chara.SetWelcomeDate(baseChara.welcomeDate);
            
            // The fixed parameters are copied only when baseChara.fixedParam is set.
            if(baseChara.fixedParam)
                chara.SetFixedParam(baseChara.fixedParam);
            
            return chara;
        }
    }
}
