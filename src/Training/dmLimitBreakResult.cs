/*
 * Shows the result of a limit break: name, maten icons, old and new maximum level and skills, read
 * from the character and LimitBreak API object in the scene setting. Start disables the screen tap
 * and starts LoadData, which fills the panels and loads the character's normal graphic, the
 * achievement sound and a voice script. It then opens the window, plays the sound and enables the
 * tap only after 1.5 seconds of waits, before playing the voice. A tap returns to limit-break
 * selection with the same character.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;
using TMPro;
using Api.Training;

namespace Training
{
    /// <summary>
    /// LoadData plays the voice script through this object's AudioSource.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class dmLimitBreakResult : MonoBehaviour
    {
        public Animator WindowAnimator;
        public List<Image> CharaImages;
        public TextMeshProUGUI CharaNameText;

        public List<Image> MatenImages;
        public TextMeshProUGUI BeforeMaxLevelText;
        public TextMeshProUGUI AfterMaxLevelText;

        public dmMatenChara.SkillBox ActiveSkill;
        public dmMatenChara.SkillBox PassiveSkill;

        public Button ClickTarget;

        public Sprite MatenOnSprite;
        public Sprite MatenOffSprite;


        private dmCharacter chara;
        private int number;

        /// <summary>
        /// Holds the before data and after character shown on screen; it comes only from the scene
        /// setting.
        /// </summary>
        Api.Training.LimitBreak api;

        Texture2D charatexture = null;
        private dmVoiceScriptData voicescript;


        void Start()
        {
            dmSe.Get();

            ClickTarget.onClick.AddListener(OnClickNext);
            ClickTarget.interactable = false;

            StartCoroutine(LoadData());
        }

        /// <summary>
        /// Sets the size to two thirds of dmParams.CardSpriteSize and the y position to 0 while
        /// keeping x.
        /// </summary>
        private void SetupCardCharaImage(RectTransform transform)
        {
            //アスペクト比がガチャ用に画像を作っているため、いろいろ大きさやら位置調整が必要になる
            Vector3 pos = transform.localPosition;
            transform.sizeDelta = dmParams.CardSpriteSize * 0.6666f;
            transform.localPosition = new Vector3(pos.x, 0);
        }


        IEnumerator LoadData()
        {
            dmLimitBreakResultSetting setting = dmSceneController.Instance.sceneSettting as dmLimitBreakResultSetting;
            if (setting != null)
            {
                chara = setting.chara;
                number = setting.number;
                api = setting.api;
            }
            else
            {
                // Without a result setting there is nothing to show, so the title scene is loaded
                // and the coroutine stops.
                dmSceneController.Instance.LoadScene(new Title.dmTitleSetting(Api.Status.Success));
                yield break;
            }

            if (api.afterChara.elem.type != dmElementData.ElementType.Daemon)
            {
                //変化させる対象がデーモンでない場合は専用のカードにする
                foreach (var image in CharaImages)
                {
                    this.SetupCardCharaImage(image.GetComponent<RectTransform>());
                }
            }

            CharaNameText.text = chara.name;

            if (chara.elemtype == dmElementData.ElementType.Daemon)
            {
                // An icon is on while its index is not greater than maten, so with maten 2 icons
                // 0, 1 and 2 are on.
                for (int i = 0; i < MatenImages.Count; i++)
                    MatenImages[i].sprite = (i > chara.maten) ? MatenOffSprite : MatenOnSprite;
            }
            else
            {
                for (int i = 0; i < MatenImages.Count; i++)
                    MatenImages[i].gameObject.SetActive(false);
            }



            BeforeMaxLevelText.text = api.beforeData.chara.maxLevel.ToString();
            AfterMaxLevelText.text = api.afterChara.maxLevel.ToString();

            {
                ActiveSkill.Set(api.afterChara.activeSkill, true);
            }

            // Only the first passive skill is shown; with none, null is passed to clear the box.
            if (api.afterChara.passiveSkillCount <= 0)
            {
                PassiveSkill.Set((dmPassiveSkillData)null, true);
            }
            else
            {
                var skill = api.afterChara.passiveSkill(0);
                PassiveSkill.Set(skill, true);
            }

            //// 変化時と同じ画像の取得
            yield return dmBundleManager.Get().LoadBundle("chara/", chara.graphic_bundle_path("Nor"), null);
            // Read only after LoadBundle has finished, so the asset comes from the loaded bundle.
            Texture2D texture = dmBundleManager.Get().GetAsset<Texture2D>("chara/", chara.graphic_bundle_path("Nor"), chara.graphic_asset_path("Nor"));
            if (texture != null)
            {
                DrawTexture(texture);
            }


            yield return dmSe.Achievement.Load();

            dmElementData spec = dmElementDataSet.Get().Find(this.chara.baseElementNo);
            this.voicescript = dmVoiceScriptDataSet.Instance.Find(spec.id, "GreatPowerUp1");
            if (this.voicescript != null)
            {
                yield return this.voicescript.Load();

            }

            //ウィンドウを開くアニメを開始
            WindowAnimator.SetTrigger("window_open");

            yield return new WaitForSeconds(0.5f);

            dmSe.Instance.Play(dmSe.Achievement.clip);

            yield return new WaitForSeconds(1.0f);

            // The tap stays disabled through the open animation, sound and waits.
            ClickTarget.interactable = true;

            if (this.voicescript != null)
            {
                var audiosource = this.GetComponent<AudioSource>();
                // DrawTexture is handed to the voice script, which can call it with textures to
                // draw while it plays.
                yield return this.voicescript.Play(this.DrawTexture, audiosource);
            }

        }

        /// <summary>
        /// One sprite is built from the texture and shared by every character image.
        /// </summary>
        void DrawTexture(Texture2D texture)
        {
            var sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));

            foreach (var charaImage in CharaImages)
            {
                charaImage.sprite = sprite;
            }
        }

        public void OnClickNext()
        {
            // Returns to selection with the same character; UpdateChara there clears the selection
            // if it has reached dmParams.MaxLevel.
            var scene = new dmLimitBreakCharaSetting(chara: this.chara);
            dmSceneController.Instance.LoadScene(scene);
        }

    }
}
