/*
 * Runs the gift-receive flow and shows its result window. Execute is a coroutine: it calls the
 * Gift API, then either shows a common dialog or loads the favorite character's portrait, the
 * first gift's image and a voice script and instantiates this window under the Canvas object.
 * Setup is called right after Instantiate, before Unity runs Start. Clicking, with an optional
 * close animation, runs the callback and destroys the window. onclose gets the API object on every
 * outcome, in the success case once the window is closed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Menu
{
    public class dmGiftWindow : MonoBehaviour
    {
        public SpriteRenderer CharaRenderer;
        public SpriteRenderer RewardRenderer;
        public SpriteRenderer FrameRenderer;
        public SpriteRenderer BgRenderer;

        public TextMeshPro RewardNumberText;
        public Button ClickTarget;

        public dmItemFrameResource framreResource;

        private dmVoiceScriptData voicescript_ = null;
        private System.Action onclose_ = null;

        public static IEnumerator Execute(dmGiftWindow prefab, dmCommonDialog dialog, GameObject loading, System.Action<Api.MainMenu.Gift> onclose)
        {
            loading.SetActive(true);
            // The achievement sound is loaded before the window exists, and Start plays
            // dmSe.Achievement.clip as soon as it appears.
            yield return dmSe.Achievement.Load();

            //Apiを通信/
            Api.MainMenu.Gift api = new Api.MainMenu.Gift();
            yield return Api.CallApi.Call<Api.MainMenu.Gift>(api, null);

            // A NoPresent result and an empty gift list each hide the loading object and wait
            // until the dialog's callback clears run. They then pass the API object to onclose and
            // stop.
            if (api.result == Api.MainMenu.Gift.Result.NoPresent)
            {
                loading.SetActive(false);

                bool run = true;
                dmCommonDialog.Create(dialog, () =>
                {
                    run = false;
                }, "受け取れませんでした");
                while (run) yield return null;

                if (onclose != null)
                {
                    onclose(api);
                }
                yield break;
            }

            if (api.gifts.Count == 0)
            {
                loading.SetActive(false);

                bool run = true;
                dmCommonDialog.Create(dialog, () =>
                {
                    run = false;
                }, "受け取れませんでした");
                while (run) yield return null;

                if (onclose != null)
                {
                    onclose(api);
                }
                yield break;
            }

            // リソースを読み込む
            dmResourceData chararesource = null;
            dmCharacter chara = null;
            string charaid = null;
            // A GreatSuccess result selects the "Lau" face and the GreatGift1 voice; any other
            // result uses "Nor" and Gift1.
            string face = api.result == Api.MainMenu.Gift.Result.GreatSuccess ? "Lau" : "Nor";
            // When the favorite is not in the player's characters, the fixed ANRI graphic and its
            // matching voice id are used instead.
            if (dmPlayer.Instance.characters.TryGetValue(dmPlayer.Instance.favorite, out chara))
            {
                chararesource = new dmResourceData("chara/", chara.graphic_bundle_path(face), chara.graphic_asset_path(face));
                charaid = chara.baseElementId;
            }
            else
            {
                chararesource = new dmResourceData("chara/", dmBundleManager.ANRI_GRAPHIC_BUNDLE(face), dmBundleManager.ANRI_GRAPHIC_ASSET(face));
                charaid = "D0000_Anri_0";
            }

            yield return chararesource.Load();
            if (api.gifts.Count > 0)   // 構造上障害は無いが
            {
                // Only the first gift is loaded and displayed; later entries in gifts are not used
                // by this window.
                yield return api.gifts[0].resource.Load();
            }

            dmVoiceScriptData voicescript = dmVoiceScriptDataSet.Instance.Find(charaid, api.result == Api.MainMenu.Gift.Result.GreatSuccess ? "GreatGift1" : "Gift1");
            if (voicescript != null)
            {
                yield return voicescript.Load();
            }

            Texture2D charatexture = dmBundleManager.Get().GetAsset<Texture2D>(chararesource);
            Texture2D rewardtexture = dmBundleManager.Get().GetAsset<Texture2D>(api.gifts[0].resource);

            // Both textures must be available; if either is missing, the same dialog path as above
            // runs instead of the window.
            if (charatexture != null && rewardtexture != null)
            {
                loading.SetActive(false);

                var root = GameObject.Find("Canvas");
                var window = Instantiate(prefab, root.GetComponent<RectTransform>());
                // The window's close callback forwards the API object, so onclose runs when the
                // player dismisses the window rather than here.
                window.Setup(api.gifts[0], charatexture, rewardtexture, voicescript, api.gifts[0].rarity, api.gifts[0].number, () =>
                {
                    if (onclose != null)
                    {
                        onclose(api);
                    }
                });
            }
            else
            {
                loading.SetActive(false);

                bool run = true;
                dmCommonDialog.Create(dialog, () =>
                {
                    run = false;
                }, "受け取れませんでした");
                while (run) yield return null;

                if (onclose != null)
                {
                    onclose(api);
                }
            }
            yield break;
        }

        void Start()
        {
            ClickTarget.onClick.AddListener(() =>
            {
                OnClick();
            });
            dmSe.Instance.Play(dmSe.Achievement.clip);
        }

        void Setup(dmRewardData data, Texture2D chara, Texture2D reward, dmVoiceScriptData voicescript, int rarity, int num, System.Action onclose)
        {
            // Each texture is wrapped in a sprite covering the whole texture with a centered
            // pivot.
            CharaRenderer.sprite = Sprite.Create(chara, new Rect(0, 0, chara.width, chara.height), new Vector2(0.5f, 0.5f));
            RewardRenderer.sprite = Sprite.Create(reward, new Rect(0, 0, reward.width, reward.height), new Vector2(0.5f, 0.5f));
            FrameRenderer.sprite = framreResource.GetItemFrameSprite(rarity);
            BgRenderer.sprite = framreResource.GetItemBgSprite(rarity);
            // With isDisplayNumber set, a num of 3 shows as x3; otherwise the count is blank.
            RewardNumberText.text = data.isDisplayNumber ? ("x" + num) : string.Empty;

            voicescript_ = voicescript;
            onclose_ = onclose;

            // Rewards of any genre other than ET_CONTENTS get a fixed scale of 70 on each axis.
            if (data.genre != dmConstants.ItemKind.ET_CONTENTS)
            {
                // 画像を小さくする.
                RewardRenderer.transform.localScale = new Vector3(70f, 70f, 70f);
            }

            if (voicescript_ != null)
            {
                GetComponent<dmVoiceScript>().Play(voicescript);
            }
        }


        void OnClick()
        {
            var anim = GetComponent<Animator>();
            // With an Animator, Close runs 0.4 seconds after the window_close trigger so the
            // animation can play. Without one, the window closes at once.
            if (anim != null)
            {
                anim.SetTrigger("window_close");
                this.Invoke("Close", 0.4f);

            }
            else
            {
                Close();
            }
        }

        void Close()
        {
            // The callback runs before Destroy, while the window object still exists.
            if (onclose_ != null)
            {
                onclose_();
            }
            Destroy(this.gameObject);
        }
    }
}
