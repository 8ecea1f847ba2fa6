/*
 * Plays the character training animation. It sends the base character and the feed characters'
 * numbers to the training API, keeps the before and after characters, and maps the outcome to a
 * local result. It then loads the before-character card texture and a sound effect, instantiates
 * the SpriteStudio animation, puts the card texture on every root in it and starts playback with
 * the sound. Either a tap, accepted only once this setup has finished, or the end of the animation
 * goes to the training result scene.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Training
{
    public class dmTrainingAnim : MonoBehaviour
    {
        [SerializeField]
        public Button ScreenPanel;

        [SerializeField]
        public Script_SpriteStudio_ManagerDraw RenderingView;

        [SerializeField]
        public GameObject AnimPrefab;

        private dmCharacter beforeChara;
        private dmCharacter afterChara;
        private Result result;

        private AudioSource audioSource;

        public void Start()
        {
            dmSe.Get();

            var setting = dmSceneController.Instance.sceneSettting as dmTrainingAnimSetting;
            StartCoroutine(CallAPI(setting));
        }

        private IEnumerator CallAPI(dmTrainingAnimSetting setting)
        {
            // Only the character numbers of the feed characters are sent.
            var feeds = setting.feeds.Select(x => x.characterNo);
            var api = new Api.Training.Character(setting.chara, feeds);
            yield return Api.CallApi.Call(api);
            beforeChara = api.beforeChara;
            afterChara = api.afterChara;
            // Any result other than Success and GreatSuccess is shown as FlipFlop.
            result = api.result == Api.Training.Character.Result.NormalSuccess ? Result.Success : api.result == Api.Training.Character.Result.GreatSuccess ? Result.GreatSuccess : Result.FlipFlop;

            // キャラ画像
            Texture2D charatexture = null;
            // The texture arrives through the callback; if it is still null afterwards, the
            // texture swap below is skipped.
            yield return dmBundleManager.Get().LoadAsset<Texture2D>("chara/", beforeChara.card_bundle_path, beforeChara.card_asset_path, (t, r, m) => charatexture = t);

            // 効果音鳴らす可能性があるので事前ロード
            dmAudioResourceData se = new dmAudioResourceData("se/", "powerup.bundle", "powerup.wav");
            yield return se.Load();

            // Animationオブジェクト生成
            var go = GameObject.Instantiate(AnimPrefab);
            // カードサイズにする
            go.transform.localScale = new Vector3(0.0093f, 0.0093f, 1.0f);
            if (null != go)
            {
                // Spriteでも統一して安全な手段でルートへの参照を取得する
                Script_SpriteStudio_Root ScriptRoot;
                ScriptRoot = Library_SpriteStudio.Utility.Parts.RootGetChild(go);
                if (null != ScriptRoot)
                {
                    // テクスチャ差し替え
                    if (null != charatexture)
                    {
                        SpriteStudioTextureChange(go, 0, charatexture);
                    }

                    // 再生前にアニメーションの更新&描画先の指定
                    // RootにSetしているのでこの値が継承される
                    ScriptRoot.InstanceManagerDraw = RenderingView;

                    // 再生終了時にdmTrainingResultシーンに遷移するように設定
                    ScriptRoot.FunctionPlayEnd = OnAnimEnd;

                    // アニメーション再生
                    ScriptRoot.AnimationPlay(GetAnimFlag(result), 1, 0, 1.0f,                       // 再生するアニメーションの指定・設定
                            Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);      // 同じアニメーションの場合、再生を継続

                    // 効果音、再生
                    if (se != null)
                    {
                        audioSource = dmSe.Instance.Play(se.clip);
                    }
                }
            }

            // Added only after the whole setup, so taps made during the API call and the loading
            // do nothing.
            ScreenPanel.onClick.AddListener(OnClick);
        }

        // 複数ある SPRITESTUDIO ROOT にTextureを割り当てる
        private void SpriteStudioTextureChange(GameObject go, int i, Texture2D texture)
        {
            // The prefab can hold several SpriteStudio roots, and each one gets the same texture
            // in slot i; the single root found above is used only for the playback setup.
            var roots = go.GetComponentsInChildren<Script_SpriteStudio_Root>();
            foreach (var item in roots)
            {
                item.TextureChangeTableMaterial(i, texture);
            }
        }

        /// <summary>
        /// Returns animation index 0 for every result.
        /// </summary>
        private int GetAnimFlag(Result result)
        {
            return 0;
        }

        // クリック時の処理
        public void OnClick()
        {
            // スキップ時は効果音を止める
            if (audioSource != null && audioSource.isPlaying)
            {
                audioSource.Stop();
            }

            // シーン遷移
            var setting = new dmTrainingResultSetting(beforeChara, afterChara, result);
            dmSceneController.Instance.LoadScene(setting.sceneName, setting);
        }

        // 再生終了時の処理
        private bool OnAnimEnd(Script_SpriteStudio_Root InstanceRoot, GameObject ObjectControl)
        {
            // シーン遷移
            OnClick();
            // The scene change has already been requested by OnClick.
            return false;
        }

        /// <summary>
        /// Builds a copy of baseChara with the experience of every feed added, each feed's
        /// CalcTrainingExp taking the base character's division. The level is looked up from the
        /// total in the element type's experience table and capped at the limit from
        /// CalcBaseLimitLevelFromRarity; if the total reaches level 45 but the limit is 40, the
        /// level becomes 40 and exp is reset to level 40's total exp. The copy replaces the
        /// player's character entry with the same characterNo.
        /// </summary>
        private dmCharacter DummyLevelup(dmCharacter baseChara, List<dmCharacter> feedCharas)
        {
         	int exp = baseChara.exp;
            foreach (var feed in feedCharas) {
                exp += feed.CalcTrainingExp(baseChara.division);
            }

            int lvl = dmParams.CharaExpTable(baseChara.elem.type).FindLevel(exp);

            // This limit is also passed as the copy's max level.
            int rarity = dmElementData.CalcBaseLimitLevelFromRarity(baseChara.elem.type, baseChara.elem.baseRarity, baseChara.maten);
            if (lvl > rarity) {
                lvl = rarity;
                exp = dmParams.CharaExpTable(baseChara.elem.type).level(lvl).totalexp;
            }

            var dum = dmCharacter.Create(
                baseChara.characterNo,
                baseChara.elementNo,
                exp,
                lvl,
                rarity,
                baseChara.hpCoef,
                baseChara.atkCoef,
                baseChara.maten,
                baseChara.favFlag,
                baseChara.lockFlag,
                baseChara.newFlag
            );
            // スキルデータ
            dum.SetName(baseChara.name);
            dum.SetupSkillLevel(baseChara.activeSkill, baseChara.passiveSkills);
            dum.SetWelcomeDate(baseChara.welcomeDate);
            if (baseChara.fixedParam)
            {
                dum.SetFixedParam(baseChara.fixedParam);
            }

            dmPlayer.Instance.characters[dum.characterNo] = dum;

            return dum;
        }
    }

    /// <summary>
    /// Hand-off into the training animation scene; CallAPI reads both chara and feeds, so both must
    /// be set before the scene is loaded.
    /// </summary>
    public class dmTrainingAnimSetting : dmSceneController.ISceneSetting
    {
        public dmCharacter chara;
        public List<dmCharacter> feeds;

        /// <summary>
        /// This form leaves chara and feeds null for the caller to fill in.
        /// </summary>
        public dmTrainingAnimSetting() { }

        public dmTrainingAnimSetting(dmCharacter chara, List<dmCharacter> feeds)
        {
            this.chara = chara;
            this.feeds = feeds;
        }

        public string sceneName { get { return "04230_kyouka_anime"; } }
    }
}
