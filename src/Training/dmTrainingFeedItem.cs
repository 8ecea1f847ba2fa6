/*
 * Shows one feed character's icon, division icon and level in a slot. SetupChara only stores the
 * character and the callback. The next Update then runs Initialize once, which fills the texts and
 * starts the icon load, and the callback fires after the icon has loaded.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Training {
    public class dmTrainingFeedItem : MonoBehaviour {
        public Image CharaImage;
        public Image DivisionImage;
        public TextMeshProUGUI LevelText;

        public dmCharacter chara { get { return chara_; } }

        dmCharacter chara_;
        System.Action<dmTrainingFeedItem> onloaded_ = null;
        bool initialized_ = false;

        public void SetupChara( dmCharacter chara, System.Action<dmTrainingFeedItem> onLoaded = null ) {
            this.chara_ = chara;
            this.onloaded_ = onLoaded;
            // Clearing the flag makes the next Update rebuild the slot for the new character.
            this.initialized_ = false;
        }
        // Update is called once per frame
        void Update() {
            if( !initialized_ && chara_ != null ) {
                Initialize();
            }
        }

        void Initialize() {
            bool isLevelMax = ( chara.level >= chara.maxLevel );
            // Boost materials always show MAX, whatever their level.
            if( chara.elem != null && chara.elem.isBoostMaterial ) {
                isLevelMax = true;
            }
            if( chara.elem != null ) {
                this.DivisionImage.sprite = dmDivisionData.GetIconSprite( chara.elem.division );
            }
            this.LevelText.text = !isLevelMax ? chara.level.ToString() : "MAX";
            StartCoroutine( LoadCharaIcon() );
            this.initialized_ = true;
        }

        IEnumerator LoadCharaIcon() {
            yield return dmBundleManager.Get().LoadImage( "chara/", chara.icon_bundle_path, chara.icon_asset_path, CharaImage );
            // Fires after the image load ends; dmTrainingChara uses it to lower its pending-load
            // count.
            onloaded_?.Invoke( this );
        }
    }
}
