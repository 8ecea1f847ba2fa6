/*
 * Fills one reused scroll row with a mission's number, title, progress, state art, claim button
 * and reward icon. The controller calls Setup whenever a row is bound or refreshed. Setup stops
 * any previous reward coroutine and clears the icon lists before starting a new one, so a recycled
 * row never shows the previous mission's rewards. The coroutine loads each reward's bundle image
 * and then cycles the icons every five seconds, while the claim button passes the bound mission
 * back through the stored callback.
 */
using Api;
using Mission = Api.Mission;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MyRoom
{
    public class dmMissionItem : MonoBehaviour
    {
        [SerializeField] public TextMeshProUGUI     NoText;
        [SerializeField] public Image               CompleteImage;
		[SerializeField] public TextMeshProUGUI     TitleText;
		[SerializeField] public Image               BgImage;
        [SerializeField] public Image               RewardImage;
        [SerializeField] public Image               FrameImage;
        [SerializeField] public Image               RewardBgImage;
        [SerializeField] public Slider              ProgressSlider;
        [SerializeField] public TextMeshProUGUI     RewardNumberText;
        [SerializeField] public TextMeshProUGUI     ScoreText;
        [SerializeField] public TextMeshProUGUI     ButtonText;
        [SerializeField] public Button              ObtainButton;

        private dmMissionData mission_;
        private dmItemFrameResource frameResource_;
        
        /// <summary>
        /// Claim handler supplied by the controller; OnClick passes it the bound mission.
        /// </summary>
        private Action<dmMissionData> call_;
        
        /// <summary>
        /// These three lists grow together in LoadRewardImage, so the same index refers to one
        /// reward, its sprite and its texture.
        /// </summary>
        private List<dmRewardData> iconReward_  = new List<dmRewardData>();
        private List<Sprite>       iconSprite_  = new List<Sprite>();
        private List<Texture2D>    iconTexture_ = new List<Texture2D>();

        /// <summary>
        /// Handle kept so the next Setup on this recycled row can stop the running icon cycle.
        /// </summary>
        private Coroutine rewardImageRoutine_;
        
        public dmMissionData mission
        {
            get { return mission_; }
        }

        public void Setup( dmMissionData mission, dmMissionController.StateSpriteTable stateSpriteTable, dmMissionController.GetButtonSpriteTable getSpriteTable, dmMissionController.BgSpriteTable bgSpriteTable, dmItemFrameResource frameResource, Action<dmMissionData> call )
        {
            gameObject.SetActive( true );

            // もう報酬画像遷移終えててもStopで問題ない
            if( rewardImageRoutine_ != null )
            {
                StopCoroutine( rewardImageRoutine_ );
                rewardImageRoutine_ = null;
            }
            
            // Progress ratio for the slider, clamped below. Example: progress 3 and threshold 10
            // give 0.3 and "3/10"; progress 12 gives 10 and 1.0. With a threshold of 0 and
            // progress of 0 or more, the clamp also sets the rate to 1.
            float rate = mission.progress * 1.0f / mission.threshold;
            int   anim = mission.progress;
            if( anim >= mission.threshold )
            {
                anim = mission.threshold;
                rate = 1.0f;
            }
            
            // The number is zero-padded to three digits, so 7 becomes "No.007".
            NoText.text = "No." + mission.displayNo.ToString( "000" );

            if( mission.state == Mission.List.MissionState.Unclear )
            {
                // Unclear titles are hidden as one full-width "？" per character, which keeps the
                // length visible without showing the text.
                StringBuilder sb = new StringBuilder();
                for( var i = 0; i < mission.title.Length; ++i )
                    sb.Append( "？" );

                TitleText.text = sb.ToString();
                ProgressSlider.value = 0;
                ScoreText.text = string.Empty;
            }
            else
            {
                string threshold = mission.threshold.ToString();
                // Thresholds of four or more digits move the threshold to a second line, so 1500
                // shows "1500" under "…/".
                string separator = ( threshold.Length < 4 ) ? "/" : "/\n";
                
                TitleText.text = mission.title;
                ProgressSlider.value = rate;
                ScoreText.text = anim.ToString() + separator + threshold;
            }

            SetStateSprite( mission.state, stateSpriteTable );
            SetBgSprite( mission.state, bgSpriteTable );
            SetObtainButton( mission.state, getSpriteTable );
            mission_ = mission;
            call_ = call;

            frameResource_ = frameResource;

            // 画像情報初期化
            iconReward_.Clear();
            iconTexture_.Clear();
            iconSprite_.Clear();
            // The mission is passed in and captured by the coroutine, so it is unaffected by a
            // later Setup except through StopCoroutine.
            rewardImageRoutine_ = StartCoroutine( RewardImageRoutine( mission ) );
        }

        private void Start()
        {
            // The listener is added once per component, and rebinding the row swaps only mission_
            // and call_.
            ObtainButton.onClick.AddListener( OnClick );
        }

        /// <summary>
        /// Only Clear enables the button; every other state uses the NG sprite unless Complete
        /// supplies its own. An unlisted state keeps textLabel null, so the previous label text
        /// stays.
        /// </summary>
        void SetObtainButton(
            Mission.List.MissionState state, 
            dmMissionController.GetButtonSpriteTable getSpriteTable) 
        {
            string textLabel = null;
            bool buttonEnable = false;
            // 標準値
            Sprite buttonSprite = getSpriteTable.NgButtonSprite;
            
            switch( state )
            {
                case Mission.List.MissionState.Unclear:
                    textLabel = "未達成";
                    break;
                case Mission.List.MissionState.Challenge:
                    textLabel = "未達成";
                    break;
                case Mission.List.MissionState.Clear:
                    textLabel = "受け取る";
                    buttonSprite = getSpriteTable.OkButtonSprite;
                    buttonEnable = true;
                    break;
                case Mission.List.MissionState.Complete:
                    textLabel = string.Empty;
                    buttonSprite = getSpriteTable.CompleteButtonSprite;
                    break;
            }

            if( textLabel != null )
                ButtonText.text = textLabel;

            ObtainButton.interactable = buttonEnable;
            ObtainButton.GetComponent<Image>().sprite = buttonSprite;
        }

        void SetBgSprite( 
            Mission.List.MissionState state, 
            dmMissionController.BgSpriteTable bgSpriteTable )
        {
            // Defaults to the Complete background for any state not listed.
            Sprite sprite = bgSpriteTable.CompleteSprite;

            switch( state )
            {
                case Mission.List.MissionState.Unclear:
                    sprite = bgSpriteTable.UnclearSprite;
                    break;
                case Mission.List.MissionState.Challenge:
                    sprite = bgSpriteTable.ChallengeSprite;
                    break;
                case Mission.List.MissionState.Clear:
                    sprite = bgSpriteTable.ClearSprite;
                    break;
                case Mission.List.MissionState.Complete:
                    sprite = bgSpriteTable.CompleteSprite;
                    break;
            }
            BgImage.sprite = sprite;
        }

        void SetStateSprite( Mission.List.MissionState state, dmMissionController.StateSpriteTable stateSpriteTable )
        {
            Sprite sprite = null;

            switch( state )
            {
                case Mission.List.MissionState.Unclear:
                case Mission.List.MissionState.Challenge:
                    sprite = stateSpriteTable.UnclearSprite;
                    break;
                case Mission.List.MissionState.Clear:
                    sprite = stateSpriteTable.ClearSprite;
                    break;
                case Mission.List.MissionState.Complete:
                    sprite = stateSpriteTable.CompleteSprite;
                    break;
            }
            
            // A null sprite, from an unlisted state or an unassigned table entry, hides the state
            // image.
            if( sprite != null )
            {
                CompleteImage.gameObject.SetActive( true );
                CompleteImage.sprite = sprite;
            }
            else
            {
                CompleteImage.gameObject.SetActive( false );
            }
        }
        
        private IEnumerator RewardImageRoutine( dmMissionData mission )
        {
            // バンドル読み込み & 画像取り出し
            foreach( var reward in mission.rewards )
            {
                // Rewards load one after another, each waiting for its resource before the image
                // is extracted.
                yield return reward.resource.Load();
                LoadRewardImage( reward );
            }

            int i = 0;

            for( ;; )
            {
                SetRewardImage( i );

                // Wraps the index; with 3 icons it runs 0, 1, 2, 0. With no icons it stays at 0
                // and SetRewardImage returns without changing anything.
                if( ++i >= iconReward_.Count )
                    i = 0;

                yield return new WaitForSeconds( 5.0f );
            }
        }

        /// <summary>
        /// A reward whose bundle or texture is missing is skipped before anything is added, which
        /// keeps the three lists aligned.
        /// </summary>
        private void LoadRewardImage( dmRewardData reward )
        {
            var bundle = dmBundleManager.Get().GetBundle( reward.resource.prefix, reward.resource.bundle );
            if( bundle == null ) return;

            var texture = bundle.LoadAsset<Texture2D>( reward.resource.path );
            if( texture == null ) return;

            // Wraps the whole texture with the pivot at its bottom-left corner.
            var sprite = Sprite.Create( texture, new Rect( 0, 0, texture.width, texture.height ), Vector2.zero );
            iconReward_.Add( reward );
            iconSprite_.Add( sprite );
            iconTexture_.Add( texture );
        }

        /// <summary>
        /// Shows the icon at index i along with rarity-based frame and background, and an "x" count
        /// when the reward asks for one.
        /// </summary>
        private void SetRewardImage( int i )
        {
            if( i >= iconSprite_.Count )
                return;
            
            if( i >= iconReward_.Count )
                return;

            RewardImage.sprite = iconSprite_[ i ];
            FrameImage.sprite = frameResource_.GetItemFrameSprite( iconReward_[ i ].rarity );
            RewardBgImage.sprite = frameResource_.GetItemBgSprite( iconReward_[ i ].rarity );

            if( iconReward_[ i ].isDisplayNumber )
            {
                RewardNumberText.text = "x" + iconReward_[ i ].number.ToString();
            }
            else
            {
                RewardNumberText.text = string.Empty;
            }
        }

        void OnClick()
        {
            if( call_ != null )
            {
                call_.Invoke( mission_ );
            }
        }
    }
}
