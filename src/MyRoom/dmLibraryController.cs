/*
 * Library hub menu. Its buttons open the encyclopedia, item list, weekly missions, album and
 * favorite-choice scenes. It also opens the profile, option and code dialogs and the help web
 * view, and plays a voice. Start runs as a coroutine: it caches the Canvas and the voice parts and
 * wires every button. It then loads the favorite character's "Nor" graphic into CharaImage. With
 * no favorite it loads the default character's graphic instead and disables the voice button. The
 * favorite found here is the one the voice button plays later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace MyRoom
{
	public class dmLibraryController : MonoBehaviour
	{
        public Image CharaImage;      
        public Button EncyclopediaButton;
        public Button ItemAlbumButton;
        public Button MissionButton;
        public Button AchieveButton;
        public Button ProfileButton;
        public Button OptionButton;
        public Button CodeButton;
        public Button HelpButton;
        public Button FavoriteButton;
        public Button VoiceButton;
        public Sprite VoiceOnSprite;
        public Sprite VoiceOffSprite;
        public Sprite VoiceNgSprite;
        public dmOptionDialog OptionDialogPrefab;
        public dmCodeDialog CodeDialogPrefab;
        public dmProfileDialog ProfileDialogPrefab;
        public GameObject ConnectingParts;
        public WebViewWindow webviewPrefab;

        private RectTransform canvas; 
        private dmCharacter favorite;
        private Image voiceimage;
        private dmVoiceScript voicescript;

        IEnumerator Start()
        {
            // Dialogs created later are parented to this cached Canvas.
            canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();

            EncyclopediaButton.onClick.AddListener(OnClickEncylopedia);
            ItemAlbumButton.onClick.AddListener(OnClickItemAlbum);
            MissionButton.onClick.AddListener(OnClickMission);
            AchieveButton.onClick.AddListener(OnClickAchieve);
            ProfileButton.onClick.AddListener(OnClickProfile);
            OptionButton.onClick.AddListener(OnClickOption);
            CodeButton.onClick.AddListener(OnClickCode);
            HelpButton.onClick.AddListener(OnClickHelp);
            FavoriteButton.onClick.AddListener(OnClickFavorite);
            VoiceButton.onClick.AddListener(OnClickVoice);

            voicescript = GetComponent<dmVoiceScript>();
            voiceimage = VoiceButton.GetComponent<Image>();

            if(dmPlayer.Instance.favorite != 0)
            {
                // If the favorite number is not among the player's characters, no image is loaded
                // and favorite stays null.
                if (dmPlayer.Instance.characters.TryGetValue( dmPlayer.Instance.favorite,out favorite))
                {
                    yield return dmBundleManager.Get().LoadImage("chara/", favorite.graphic_bundle_path("Nor"),favorite.graphic_asset_path("Nor"), CharaImage);        
                }
            }
            else{
                yield return dmBundleManager.Get().LoadImage("chara/", dmBundleManager.ANRI_GRAPHIC_BUNDLE("Nor"),dmBundleManager.ANRI_GRAPHIC_ASSET("Nor"), CharaImage);        
                // With no favorite, the voice button shows the Ng sprite and cannot be pressed.
                voiceimage.sprite = VoiceNgSprite;
                VoiceButton.interactable = false;
            }
        }

        public void OnClickEncylopedia()
        {
            dmSceneController.Instance.LoadScene(new dmEncyclopediaSetting());
        }

        public void OnClickItemAlbum()
        {
            dmSceneController.Instance.LoadScene(new dmItemHoldListSetting());
        }

        public void OnClickMission()
        {
            // The mission scene always opens on the weekly tab.
            dmSceneController.Instance.LoadScene(new dmMissionSetting(dmMissionSetting.Tab.Weekly));
        }

        public void OnClickAchieve()
        {
            dmSceneController.Instance.LoadScene(new dmAlbumSetting());
        }

        public void OnClickProfile()
        {
            // The profile dialog gets this controller and the connecting indicator.
            dmProfileDialog.CreateDialog(this, ProfileDialogPrefab, ConnectingParts);
        }

        public void OnClickOption()
        {
            var optionDialog = Instantiate(OptionDialogPrefab, canvas);
            // The option dialog receives this object's AudioSource as its voice source.
            optionDialog.voicescriptSource = this.GetComponent<AudioSource>();
        }

        public void OnClickCode()
        {
            Instantiate(CodeDialogPrefab, canvas);
        }

        public void OnClickHelp()
        {
            // Opens the help page in a web view, using the help URL from the network config.
            WebViewWindow.Open(webviewPrefab, Config.Get().networkConfig.helpURL);
        }

        public void OnClickVoice()
        {
            // Plays a Flavor voice for the favorite character cached in Start.
            voicescript.Play(favorite, dmVoiceData.Type.Flavor);
        }

        public void OnClickFavorite()
        {
            dmSceneController.Instance.LoadScene(new dmFavoriteChoiceSetting());
        }
	}
}
