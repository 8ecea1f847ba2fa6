/*
 * Plays the limit-break effect for a character and then opens its result scene. Start shows the
 * loading indicator and runs LoadData, which calls the LimitBreak API and loads the card and
 * seed-item textures and the sound effect. LoadData then instantiates the animation, swaps those
 * textures into it and plays it together with the sound. Either the animation's end callback or a
 * click on ClickTarget calls ChangeScene, which stops the sound and opens the result scene with
 * the character, the number and the finished API object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Api;
using Api.Training;
using Library_SpriteStudio;

namespace Training
{
    /// <summary>
    /// SceneID.LimitBreakAnimのコントローラー
    /// </summary>
    public class dmLimitBreakAnim : MonoBehaviour
    {

        /// <summary> ロード中表示</summary>
        public GameObject Loading = null;
        /// <summary> アニメーションの親 </summary>
        public Script_SpriteStudio_ManagerDraw RenderingView = null;
        /// <summary> 再生するアニメ</summary>
        public GameObject AnimPrefab;
        /// <summary> クリックしたら閉じるためのボタン </summary>
        public Button ClickTarget;

        private AudioSource audioSource = null;
        /// <summary>
        /// Sound played with the animation; loaded in LoadData before playback starts.
        /// </summary>
        private dmAudioResourceData se = new dmAudioResourceData("se/", "skill_powerup.bundle", "skill_powerup.wav");

        /// <summary>
        /// Texture table slots of the animation that receive the character card and the item icon.
        /// </summary>
        private const int CharaTextureIndex = 0;
        private const int ItemTextureIndex = 1;

        private dmCharacter chara;
        private dmItemData seed;
        private int number;
        private LimitBreak api;

        private void Start()
        {
            dmSe.Get();

            Loading.SetActive(true);

            StartCoroutine(LoadData());
        }


        private IEnumerator LoadData()
        {
            dmLimitBreakAnimSetting setting = dmSceneController.Instance.sceneSettting as dmLimitBreakAnimSetting;
            // Without a setting the scene cannot run, so it goes to the title scene.
            if (setting == null)
            {
                dmSceneController.Instance.LoadScene(new Title.dmTitleSetting(Status.Success));
                yield break;
            }

            this.chara = setting.chara;
            this.number = setting.number;

            this.api = new LimitBreak(this.chara, this.number);
            // リミット解放APIを呼ぶ
            yield return CallApi.Call<LimitBreak>(this.api);
            // Read only after the API call has returned; its bundle and icon select the item
            // texture.
            dmItemData itemspec = this.chara.limitBreakSeedSpec;

            // 絵柄のロード
            yield return dmBundleManager.Get().LoadBundle("chara/", this.chara.card_bundle_path);
            yield return dmBundleManager.Get().LoadBundle("itemicon/", itemspec.bundle);
            Texture2D charatexture = dmBundleManager.Get().GetAsset<Texture2D>("chara/", this.chara.card_bundle_path, this.chara.card_asset_path);
            Texture2D itemtexture = dmBundleManager.Get().GetAsset<Texture2D>("itemicon/", itemspec.bundle, itemspec.icon);

            yield return this.se.Load();
            // The click listener is added only after the API call and all loading finish, so a
            // click cannot leave the scene before the result exists.
            ClickTarget.onClick.AddListener(OnClick);

            Loading.SetActive(false);

            GameObject go = Instantiate(AnimPrefab);
            go.transform.localScale = new Vector3(0.0093f, 0.0093f, 1.0f);
            if (go != null)
            {
                // ロードしたテクスチャを差し替える
                ChangeAnimTexture(go, charatexture, itemtexture);

                Script_SpriteStudio_Root root = Utility.Parts.RootGetChild(go);
                if (root != null)
                {
                    // Draws through RenderingView and reports the end of playback to
                    // callbackPlayEnd.
                    root.InstanceManagerDraw = this.RenderingView;
                    root.FunctionPlayEnd = callbackPlayEnd;
                    root.AnimationPlay(0, 1); // アニメーション再生
                    this.audioSource = dmSe.Instance.Play(se.clip);
                }
            }
        }

        /// <summary>
        /// アニメのテクスチャを変更します。
        /// </summary>
        /// <param name="go"> アニメ本体 </param>
        /// <param name="charatexture"> キャラクター画像 </param>
        /// <param name="itemtexture"> アイテム画像 </param>
        private void ChangeAnimTexture(GameObject go, Texture2D charatexture, Texture2D itemtexture)
        {
            // Applies to every SpriteStudio root in the instance; a null texture leaves its slot
            // unchanged.
            foreach (var root in go.GetComponentsInChildren<Script_SpriteStudio_Root>())
            {
                if (charatexture != null)
                {
                    root.TextureChangeTableMaterial(CharaTextureIndex, charatexture);
                }
                if (itemtexture != null)
                {
                    root.TextureChangeTableMaterial(ItemTextureIndex, itemtexture);
                }
            }
        }

        private void ChangeScene()
        {
            // Stops the effect sound if it is still playing so it does not carry into the result
            // scene.
            if(audioSource != null && audioSource.isPlaying)
            {
                audioSource.Stop();
            }

            // The API object is passed along so the result scene can use its response.
            dmSceneController.Instance.LoadScene(new dmLimitBreakResultSetting(this.chara, this.number, this.api));
        }

        /// <summary>
        /// プレイ終了コールバック
        /// </summary>
        private bool callbackPlayEnd(Script_SpriteStudio_Root InstanceRoot, GameObject ObjectControl)
        {
            // エフェクト再生終了を検知して遷移
            ChangeScene();
            return false;
        }

        // クリックした時
        public void OnClick()
        {
            ChangeScene();
        }
    }

    /// <summary>
    /// SceneID.LimitBreakAnimのコントローラーに引き渡すデータ
    /// </summary>
    public class dmLimitBreakAnimSetting : dmSceneController.ISceneSetting
    {
        public dmCharacter chara;
        public int number;

        public dmLimitBreakAnimSetting(dmCharacter chara, int number)
        {
            this.chara = chara;
            this.number = number;
        }

        public string sceneName { get { return "04530_genkai_anime"; } }
    }
}
