/*
 * Plays the maten animation for the character in the scene setting. Start hooks the screen tap and
 * runs CallAPI, which calls the Maten API, loads the before and after card textures and the
 * material icons, picks a sound, then instantiates the SpriteStudio prefab and swaps those
 * textures in before playing. A tap moves on to the maten result scene, except that at the top
 * maten rank taps are ignored until the animation-end callback, which triggers the move itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Api.Training;

namespace Training
{
    public class dmMatenAnim : MonoBehaviour
    {
        [SerializeField]
        private Button ScreenPanel;
        [SerializeField]
        private Script_SpriteStudio_ManagerDraw RenderingView;
        [SerializeField]
        private GameObject AnimPrefab;

        [SerializeField]
        private Texture2D TransparentTexture;

        /// <summary>
        /// Set from the Maten API response; OnClick ignores taps while afterChara is still null.
        /// </summary>
        dmCharacter beforeChara;
        dmCharacter afterChara;

        dmAudioResourceData maten1 = new dmAudioResourceData("se/", "maten.bundle", "maten.wav");
        dmAudioResourceData maten2 = new dmAudioResourceData("se/", "maten2.bundle", "maten2.wav");

        AudioSource audioSource;
        /// <summary>
        /// Set when the animation finishes; only checked for characters at dmParams.MaxMaten.
        /// </summary>
        bool animEnd_ = false;

        ///シーンから飛んできたときに呼ばれる
        public void Start()
        {
            dmSe.Get();

            ScreenPanel.onClick.AddListener(OnClick);
            var setting = dmSceneController.Instance.sceneSettting as dmMatenAnimSetting;


            StartCoroutine(CallAPI(setting));
        }


        IEnumerator CallAPI(dmMatenAnimSetting setting)
        { 
            // 魔転する応答を取得する
            IEnumerable<dmItemData> materials = null;
            // The callback stores the before and after characters and the material items, which
            // every later step reads.
            yield return Api.CallApi.Call<Api.Training.Maten>
            (
                new Maten(setting.chara),
                (api, status) =>
                {
                    beforeChara = api.beforeChara;
                    afterChara = api.afterChara;
                    materials = api.materials;
                }
            );


            // 魔転前後のキャラ画像
            Texture2D beforetexture = null;
            Texture2D aftertexture = null;
            yield return dmBundleManager.Get().LoadAsset<Texture2D>("chara/", beforeChara.card_bundle_path, beforeChara.card_asset_path, (t, r, m) =>
            {
                beforetexture = t;
            });
            yield return dmBundleManager.Get().LoadAsset<Texture2D>("chara/", afterChara.card_bundle_path, afterChara.card_asset_path, (t, r, m) =>
            {
                aftertexture = t;
            });

            // 魔転時のアイテム画像
            List<Texture2D> materialtextures = new List<Texture2D>();
            foreach (var mat in materials)
            {
                // Icons load one at a time and only non-null textures are kept, so the list has no
                // gaps.
                yield return dmBundleManager.Get().LoadAsset<Texture2D>("itemicon/", mat.bundle, mat.icon, (t, r, m) =>
                {
                    if (t != null)
                    {
                        materialtextures.Add(t);
                    }
                });
            }

            // 再生する音
            var se = afterChara.maten != dmParams.MaxMaten ? maten1 : maten2;
            yield return se.Load();

            // アニメ再生の生成と容易
            var go = GameObject.Instantiate(AnimPrefab, RenderingView.transform);
            go.transform.localScale = new Vector3(0.0093f, 0.0093f, 1.0f);
            var prefab = go.GetComponent<Script_SpriteStudio_ControlPrefab>();
            var root = prefab.GetComponentInChildren<Script_SpriteStudio_Root>();
            // The root may not exist right after instantiation, so the search repeats once per
            // frame until it is found.
            while (root == null)
            {
                yield return null;
                root = prefab.GetComponentInChildren<Script_SpriteStudio_Root>();
            }

            // アニメ再生前に、アニメの内容を差し替える
            var roots = go.GetComponentsInChildren<Script_SpriteStudio_Root>();
            // Texture table slots: 1 is the after card, 2 the before card, 3 to 7 the material
            // icons, each applied to every root in the prefab.
            ChangeTexture(roots, 1, aftertexture);
            ChangeTexture(roots, 2, beforetexture);

            // With two loaded icons, slots 3 and 4 get them and 5 to 7 get TransparentTexture;
            // icons past the fifth are not used.
            for (int i = 0; i < 5; i++)
            {
                if (i < materialtextures.Count)
                {
                    ChangeTexture(roots, 3 + i, materialtextures[i]);
                }
                else
                {
                    ChangeTexture(roots, 3 + i, TransparentTexture);
                }
            }

            // Registered before playing so the end callback is in place when the animation stops.
            root.FunctionPlayEnd = OnAnimEnd;
            root.AnimationPlay(GetAnimFlag(afterChara), 1, 0, 1.0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE, string.Empty, int.MinValue, string.Empty, int.MaxValue);
            audioSource = dmSe.Instance.Play(se.clip);
            // This listener was already added in Start, so it is removed first to keep a single registration.
            ScreenPanel.onClick.RemoveListener(OnClick);
            ScreenPanel.onClick.AddListener(OnClick);
        }

        private void ChangeTexture(Script_SpriteStudio_Root[] roots, int i, Texture2D tex)
        {
            foreach (var root in roots)
            {
                root.TextureChangeTableMaterial(i, tex);
            }
        }

        /// <summary>フラグを生成する</summary>
        private int GetAnimFlag(dmCharacter afterChara)
        {
            // 0 selects the top-rank animation for a character at dmParams.MaxMaten, 1 every other
            // step; passed as the first AnimationPlay argument.
            return (afterChara.maten == dmParams.MaxMaten ? 0 : 1);
        }

        // アニメ再生中に押された時
        public void OnClick()
        {
            if (afterChara == null)
            {
                return;
            }

            // At the top maten rank taps do nothing until OnAnimEnd sets animEnd_.
            if (afterChara.maten == dmParams.MaxMaten && !animEnd_)
            {
                return;
            }

            // The sound started with the animation is cut before leaving.
            if (audioSource != null && audioSource.isPlaying)
            {
                // アニメ中に再生しているものは途中で切る
                audioSource.Stop();
            }
            var scene = new dmMatenResultSetting(beforeChara, afterChara);
            dmSceneController.Instance.LoadScene(scene.sceneName, scene);
        }

        bool OnAnimEnd(Script_SpriteStudio_Root InstanceRoot, GameObject ObjectControl)
        {
            // The flag is set before calling OnClick so the top-rank check passes; for lower ranks
            // this also moves on without a tap.
            animEnd_ = true;
            // 一番上のランクのキャラの場合、アニメが終わったら自動遷移
            this.OnClick();
            return true;
        }

        /// <summary>
        /// Builds a character one maten step above baseChara, using the element listed for that
        /// step and a maximum level computed from rarity for it, while copying level, exp,
        /// coefficients, flags, name, skills and date. The result also replaces the player's entry
        /// for that characterNo.
        /// </summary>
        private dmCharacter DummyMaten(dmCharacter baseChara)
        {
            var nextMaten = baseChara.maten + 1;
            var nextMax = dmElementData.CalcBaseLimitLevelFromRarity(
                baseChara.elem.type, baseChara.elem.baseRarity, nextMaten);
            var nextbase = baseChara.elem.daemon.maten.matens[nextMaten].elementNo;
            var dummy = dmCharacter.Create(baseChara.characterNo,
                nextbase, baseChara.exp, baseChara.level, nextMax, baseChara.hpCoef, baseChara.atkCoef, nextMaten,
                baseChara.favFlag, baseChara.lockFlag, baseChara.newFlag);
            dummy.SetName(baseChara.name);
            dummy.SetupSkillLevel(baseChara.activeSkill, baseChara.passiveSkills);
            dummy.SetWelcomeDate(baseChara.welcomeDate);
            if (baseChara.fixedParam)
            {
                dummy.SetFixedParam(baseChara.fixedParam);
            }
            dmPlayer.Instance.characters[dummy.characterNo] = dummy;
            return dummy;
        }

    }
}
