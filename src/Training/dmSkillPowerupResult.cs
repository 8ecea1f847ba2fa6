/*
 * Shows the outcome of a skill power-up: before and after skill boxes for the skill named by
 * target and index, the after character's sprite, a sound effect and, when one exists, a voice
 * line. Initialize fills the boxes and background sprites while the window is still hidden.
 * LoadCharaImage then loads the sprite and audio, opens the window through the Canvas animator and
 * only after that accepts taps. A tap returns to the power-up screen with the after character and
 * the same skill selected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Training
{
    /// <summary>
    /// The voice line is played through this object's AudioSource.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class dmSkillPowerupResult : MonoBehaviour
    {
        public Image CharaImage;
        public Image CharaBeatImage;
        public CanvasGroup BgWindow;
        public dmMatenChara.SkillBox BeforeSkill;
        public dmMatenChara.SkillBox AfterSkill;
        public Image BeforeSkillBgImage;
        public Image AfterSkillBgImage;
        public Sprite ActiveSkillSprite;
        public Sprite PassiveSkillSprite;

        // 演出スキップボタン
        public Button CommitButton;

        // スキップできるよボタン
        public GameObject TapToNext;

        #region result member

        private dmCharacter beforeChara;
        private dmCharacter afterChara;
        private dmSkillPowerup.Target target;
        private dmVoiceScriptData voicescript;
        private int index;

        #endregion

        private void Start()
        {
            dmSe.Get();

            TapToNext.SetActive(false);

            var setting = dmSceneController.Instance.sceneSettting as dmSkillPowerupResultSetting;

            // 初期オブジェクト設定
            Initialize(setting);
        }

        /// <summary>
        /// target and index must be stored before SetBox runs, because SetBox reads them from the
        /// fields to pick the skill.
        /// </summary>
        private void Initialize(dmSkillPowerupResultSetting setting)
        {
            afterChara = setting.afterChara;
            beforeChara = setting.beforeChara;
            target = setting.target;
            index = setting.index;

            // ウィンドウは強化完了後表示なので非表示にしておく
            BgWindow.alpha = 0.0f;

            // スキル詳細にセットしていく
            SetBox(BeforeSkill, beforeChara, false);
            SetBox(AfterSkill, afterChara, true);

            // スキルの画像もアクティブとパッシブどちらが強化されたか?
            BeforeSkillBgImage.sprite = target == dmSkillPowerup.Target.ActiveSkill ? ActiveSkillSprite : PassiveSkillSprite;
            AfterSkillBgImage.sprite = target == dmSkillPowerup.Target.ActiveSkill ? ActiveSkillSprite : PassiveSkillSprite;

            // May be null; LoadCharaImage checks it before loading and again before playing the
            // voice.
            voicescript = afterChara.voicescript(dmVoiceData.Type.GreatPowerUp);

            StartCoroutine(LoadCharaImage());
        }

        // カード画像サイズにする
        private void SetupCardCharaImage(RectTransform transform)
        {
            // Keeps the x position, sets y to 0 and sizes the image to about two thirds of the
            // configured card sprite size.
            var pos = transform.localPosition;
            // テクスチャそのものの大きいサイズをゲームで変更したサイズに合わせるためにu=0.6666を計算に
            transform.sizeDelta = dmParams.CardSpriteSize * 0.6666f;
            transform.localPosition = new Vector3(pos.x, 0.0f);
        }

        /// <summary>
        /// Only non-Daemon element types are resized to card proportions; Daemon images keep their
        /// layout size.
        /// </summary>
        private IEnumerator LoadCharaImage()
        {
            // 新キャラの見た目に変化させる
            if (afterChara.elem.type != dmElementData.ElementType.Daemon)
            {
                SetupCardCharaImage(CharaImage.GetComponent<RectTransform>());
                SetupCardCharaImage(CharaBeatImage.GetComponent<RectTransform>());
            }

            yield return dmBundleManager.Get().LoadSprite("chara/", afterChara.graphic_bundle_path("Lau"), afterChara.graphic_asset_path("Lau"), (s, r, m) => 
            {
                // キャラをセットする
                CharaImage.sprite = s;
                CharaBeatImage.sprite = s;
            });

            // 効果音読み込み
            yield return dmSe.Achievement.Load();

            if (null != voicescript)
            {
                // ボイス読み込み
                yield return voicescript.Load();
            }

            // ウィンドウ開くアニメーション
            GameObject.Find("Canvas").GetComponent<Animator>().SetTrigger("window_open");

            // 演出スキップ可能
            TapToNext.SetActive(true);
            CommitButton.onClick.AddListener(OnClick);

            //音を鳴らす
            dmSe.Instance.Play(dmSe.Achievement.clip);

            // The voice starts one second after the sound effect. DrawTexture is passed as a
            // callback that receives textures during voice playback and shows them on both
            // character images.
            if (null != voicescript)
            {
                var audiosource = GetComponent<AudioSource>();
                yield return new WaitForSeconds(1.0f);
                yield return voicescript.Play(DrawTexture, audiosource);
            }
        }

        /// <summary>
        /// Wraps the whole texture in a sprite with its pivot at the bottom-left corner and shows
        /// it on both character images.
        /// </summary>
        private void DrawTexture(Texture2D texture)
        {
            var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            CharaImage.sprite = sprite;
            CharaBeatImage.sprite = sprite;
        }

        /// <summary>
        /// Picks either the active skill or the passive skill at index, depending on target; the
        /// after box's level text is coloured green and the before box's white.
        /// </summary>
        private void SetBox(dmMatenChara.SkillBox box, dmCharacter chara, bool isLevelup)
        {
            switch (target)
            {
                case dmSkillPowerup.Target.ActiveSkill:
                    box.Set(chara.activeSkill, true);
                    break;
                case dmSkillPowerup.Target.PassiveSkill:
                    box.Set(chara.passiveSkill(index), true);
                    break;
            }
            if (isLevelup)
            {
                box.LevelText.color = new Color(0.33333334f, 1.0f, 0.0f, 1.0f);
            }
            else
            {
                box.LevelText.color = Color.white;
            }
        }

        /// <summary>
        /// Reopens the power-up screen for afterChara with the same target and index, so the
        /// upgraded skill is selected again if Initialize can still show it.
        /// </summary>
        private void OnClick()
        {
            var setting = new dmSkillPowerupSetting(afterChara, target, index);
            dmSceneController.Instance.LoadScene(setting.sceneName, setting);
        }
    }

    /// <summary>
    /// Hand-off from the animation scene to the result scene.
    /// </summary>
    public class dmSkillPowerupResultSetting : dmSceneController.ISceneSetting
    {
        public dmCharacter beforeChara;
        public dmCharacter afterChara;
        public dmSkillPowerup.Target target;
        public int index;

        public string sceneName { get { return "04630_SkillPowerUP_comp"; } }
    }
}
