/*
 * Plays the skill power-up animation scene. It sends the skill-up request for the character, skill
 * kind and index from dmSkillPowerupAnimSetting, then keeps the before and after characters and
 * the consumed materials from the response. After loading the card bundle, the item icon bundles
 * and the sound effect, it instantiates the SpriteStudio animation, swaps in the after-character
 * card and the material icons, and plays it with the sound. Both the end of the animation and a
 * tap on the screen lead to the result scene with the before and after characters, the target and
 * the index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Training
{
    public class dmSkillPowerupAnim : MonoBehaviour
    {
        [SerializeField]
        public Button ScreenPanel;

        [SerializeField]
        public Script_SpriteStudio_ManagerDraw RenderingView;

        [SerializeField]
        public GameObject AnimPrefab;

        [SerializeField]
        private Texture2D TransparentTexture;

        private dmCharacter beforeChara;
        private dmCharacter afterChara;
        private IEnumerable<dmItemData> materials;
        private dmSkillPowerup.Target target;
        private int index;

        private AudioSource audioSource;
        /// <summary>
        /// Loaded in CallAPI before the animation starts and played in StartAnimation.
        /// </summary>
        private dmAudioResourceData se = new dmAudioResourceData("se/", "skill_powerup.bundle", "skill_powerup.wav");

        public void Start()
        {
            dmSe.Get();

            var setting = dmSceneController.Instance.sceneSettting as dmSkillPowerupAnimSetting;
            StartCoroutine(CallAPI(setting));
        }

        /// <summary>
        /// The order matters: the response must be stored before the bundles can be named from it,
        /// the bundles must be loaded before StartAnimation pulls assets out of them, and the tap
        /// listener is added only once the animation has started, so taps made earlier do nothing.
        /// </summary>
        private IEnumerator CallAPI(dmSkillPowerupAnimSetting setting)
        {
            var api = new Api.Training.Skillup(setting.chara, setting.target, setting.index);
            yield return Api.CallApi.Call(api);
            beforeChara = api.beforeChara;
            afterChara = api.afterChara;
            materials = api.materials;
            target = setting.target;
            index = setting.index;

            yield return dmBundleManager.Get().LoadBundle("chara/", afterChara.card_bundle_path);
            foreach (var mat in materials)
            {
                yield return dmBundleManager.Get().LoadBundle("itemicon/", mat.bundle);
            }

            yield return se.Load();

            StartAnimation();

            ScreenPanel.onClick.AddListener(OnClick);
        }

        /// <summary>
        /// Texture slot 0 gets the after-character card, and slots 2 to 6 get up to five material
        /// icons. Materials whose icon asset is not found are skipped, and the remaining slots are
        /// filled with TransparentTexture; if two icons are found, for example, they go into slots
        /// 2 and 3 and slots 4 to 6 become transparent.
        /// </summary>
        private void StartAnimation()
        {
            var afterCharaCardTexture = dmBundleManager.Get().GetAsset<Texture2D>("chara/", afterChara.card_bundle_path, afterChara.card_asset_path);

            var materialCount = 0;
            var matIconTextures = new Texture2D[5];
            foreach (var mat in materials)
            {
                var tex = dmBundleManager.Get().GetAsset<Texture2D>("itemicon/", mat.bundle, mat.icon);
                if (tex != null)
                {
                    matIconTextures[materialCount] = tex;
                    materialCount++;
                }
            }
            for (; materialCount < 5; materialCount++)
            {
                matIconTextures[materialCount] = TransparentTexture;
            }

            // Animationオブジェクト生成
            var go = GameObject.Instantiate(AnimPrefab);
            go.transform.localScale = new Vector3(0.01f, 0.01f, 1.0f);
            if (null != go)
            {
                // Spriteでも統一して安全な手段でルートへの参照を取得する
                Script_SpriteStudio_Root ScriptRoot;
                ScriptRoot = Library_SpriteStudio.Utility.Parts.RootGetChild(go);

                if (null != ScriptRoot)
                {
                    // テクスチャ差し替え
                    if (null != afterCharaCardTexture)
                    {
                        ScriptRoot.TextureChangeTableMaterial(0, afterCharaCardTexture);
                    }
                    for (var i = 0; i < matIconTextures.Length; i++)
                    {
                        ScriptRoot.TextureChangeTableMaterial(i + 2, matIconTextures[i]);
                    }

                    // 再生前にアニメーションの更新&描画先の指定
                    // RootにSetしているのでこの値が継承される
                    ScriptRoot.InstanceManagerDraw = RenderingView;

                    // 再生終了時にdmSkillPowerupResultシーンに遷移するように設定
                    ScriptRoot.FunctionPlayEnd = OnAnimEnd;

                    // アニメーション再生
                    ScriptRoot.AnimationPlay(GetAnimFlag(afterChara), 1, 0, 1.0f,                       // 再生するアニメーションの指定・設定
                            Script_SpriteStudio_Root.PlayStyle.NO_CHANGE);      // 同じアニメーションの場合、再生を継続

                    // 効果音、再生
                    audioSource = dmSe.Instance.Play(se.clip);
                }
            }
        }

        /// <summary>
        /// Returns animation index 0 whatever the character, so the same animation is always
        /// played.
        /// </summary>
        private int GetAnimFlag(dmCharacter afterChara)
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
            var setting = new dmSkillPowerupResultSetting();
            // Everything the result scene needs is copied from the API response and the incoming
            // setting.
            setting.beforeChara = beforeChara;
            setting.afterChara = afterChara;
            setting.target = target;
            setting.index = index;
            dmSceneController.Instance.LoadScene(setting.sceneName, setting);
        }

        // 再生終了時の処理
        private bool OnAnimEnd(Script_SpriteStudio_Root InstanceRoot, GameObject ObjectControl)
        {
            // シーン遷移
            OnClick();
            // OnClick has already requested the scene change by the time this returns.
            return false;
        }

        /// <summary>
        /// Builds a copy of baseChara with the selected skill one level higher. The copy keeps the
        /// constructor fields, the name, the welcome date and the fixed parameter, and it is stored
        /// in the player's character table under the same characterNo, replacing the entry that was
        /// there.
        /// </summary>
        private dmCharacter DummyLevelupSkill(dmCharacter baseChara, dmSkillPowerup.Target target, int index)
        {
            var dum = dmCharacter.Create(
                baseChara.characterNo,
                baseChara.elementNo,
                baseChara.exp,
                baseChara.level,
                baseChara.maxLevel,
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

            switch (target)
            {
                // アクティブスキル
                case dmSkillPowerup.Target.ActiveSkill:
                    dum.activeSkill.level += 1;
                    break;
                // パッシブスキル
                case dmSkillPowerup.Target.PassiveSkill:
                    dum.passiveSkill(index).level += 1;
                    break;
            }

            // Passes the incremented skill levels back through SetupSkillLevel.
            dum.SetupSkillLevel(dum.activeSkill, dum.passiveSkills);

            dmPlayer.Instance.characters[dum.characterNo] = dum;

            return dum;
        }
    }

    /// <summary>
    /// Hand-off from the power-up screen to the animation scene; index is only meaningful for
    /// passive skills.
    /// </summary>
    public class dmSkillPowerupAnimSetting : dmSceneController.ISceneSetting
    {
        public dmCharacter chara;
        public dmSkillPowerup.Target target;
        public int index;

        public string sceneName { get { return "04620_skill_anime"; } }
    }
}
