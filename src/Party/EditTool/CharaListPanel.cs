/*
 * Debug editor panel that lists the player's characters of one element type, shows the selected
 * one's level, experience, stats and skills, and lets the user rewrite levels, duplicate the
 * character or remove it. Tab buttons change elemtype and call SetupCharas, which rebuilds the
 * list from dmPlayer.Instance.characters and clears the selection. Clicking a list item stores it
 * in select_ and fills the spec fields through UpdateSpec. Commit, duplicate and remove read
 * select_ through the chara property, so each handler first returns when nothing is selected. Back
 * hands control to PartyEditPanel.SetToTop.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

namespace Party.EditTool
{
    public class CharaListPanel : MonoBehaviour
    {
        public Button DaemonTab;
        public Button MonsterTab;
        public Button GimmickTab;
        public PartyEditPanel EditPanel;
        public ScrollRect CharaListView;
        public RectTransform CharaListContent;
        /// <summary>
        /// Template item: Start deactivates it, and SetupCharas clones it into CharaListContent
        /// once for each listed character.
        /// </summary>
        public CharaListItem CharaListPrefab;
        
        public Text ElemNameText;
        public InputField LevelTextField;
        public Text ExpText;
        public Text AtkText;
        public Text ActiveSkillNameText;
        public InputField ActiveSkillLevelTextField;
        public Text PassiveSkillNameText;
        public InputField PassiveSkillLevelTextField;
        public Button CommitButton;
        public Button DuplicateButton;
        public Button RemoveButton;
        public Button BackButton;

        /// <summary>
        /// Currently selected list item. It is null after every rebuild, and the chara property
        /// dereferences it.
        /// </summary>
        private CharaListItem select_;
        /// <summary>
        /// Element type shown by the list. It starts on Daemon and is changed only by the three tab
        /// handlers.
        /// </summary>
        private dmElementData.ElementType elemtype = dmElementData.ElementType.Daemon;


        /// <summary>
        /// Listeners are added in Awake, so they are in place before Start builds the first list.
        /// </summary>
        void Awake()
        {
            DaemonTab.onClick.AddListener( OnClickDaemonTab );
            MonsterTab.onClick.AddListener( OnClickMonsterTab );
            GimmickTab.onClick.AddListener( OnClickGimmickTab );
            CommitButton.onClick.AddListener( OnClickCommit );
            DuplicateButton.onClick.AddListener( OnClickDuplicate );
            RemoveButton.onClick.AddListener( OnClickRemove );
            BackButton.onClick.AddListener( OnClickBack );
        }

        void Start()
        {
            // The template is hidden before the first rebuild, so the active-only destroy loop
            // skips it and it is never shown as a character.
            CharaListPrefab.gameObject.SetActive( false );
            SetupCharas();
        }

        private void SetupCharas()
        {
            // Children are walked from the last index down, so removing them does not disturb the
            // indices still to visit. Only active children are destroyed, which keeps the inactive
            // template if it sits under the content.
            for( int i = CharaListContent.transform.childCount - 1; i >= 0; --i )
            {
                var child = CharaListContent.transform.GetChild( i ).gameObject;
                if( child.activeInHierarchy ) Destroy( child );
            }

            // Deferred LINQ query over the dictionary values whose element type matches the
            // current tab. The loop below enumerates it once.
            var charas = dmPlayer.Instance.characters
                .Where( itr => itr.Value.elem.type == elemtype )
                .Select( itr => itr.Value );
            
            foreach( var chara in charas )
            {
                var charaitem = Instantiate<CharaListItem>( CharaListPrefab, CharaListContent );
                charaitem.Setup( chara, OnClickChara );
                charaitem.gameObject.SetActive( true );
            }

            // The old items were destroyed, so any previous selection no longer points at a listed
            // item.
            select_ = null;
            // Runs ScrollTop by name 0.1 seconds later rather than immediately.
            Invoke( "ScrollTop", 0.1f );
        }

        void Update()
        {
        }

        private void OnClickDaemonTab()
        {
            elemtype = dmElementData.ElementType.Daemon;
            SetupCharas();
        }

        private void OnClickMonsterTab()
        {
            elemtype = dmElementData.ElementType.Monster;
            SetupCharas();
        }

        private void OnClickGimmickTab()
        {
            elemtype = dmElementData.ElementType.Gimmick;
            SetupCharas();
        }

        private void OnClickCommit()
        {
            if( select_ == null )
            {
                return;
            }
            UpdateChara();
        }

        private void OnClickDuplicate()
        {
            if( select_ == null )
            {
                return;
            }
            Duplicate();
        }

        private void OnClickRemove()
        {
            if( select_ == null )
            {
                return;
            }
            // Removes the character from the player's dictionary by its number, then rebuilds the
            // list, which also clears the selection.
            dmPlayer.Instance.characters.Remove( chara.characterNo );
            SetupCharas();
        }

        private void OnClickBack()
        {
            // Returns to the top menu. SetToTop hides this panel along with its sibling panels.
            EditPanel.SetToTop();
        }

        public void OnClickChara( CharaListItem item )
        {
            select_ = item;
            UpdateSpec();
        }

        /// <summary>
        /// Assumes select_ is set, since every read of chara goes through it. Only the first
        /// passive skill is shown, and its name and level fields are hidden when the character has
        /// none. The active skill fields are hidden when activeSkill is null.
        /// </summary>
        public void UpdateSpec()
        {
            ElemNameText.text = chara.name;
            LevelTextField.text = chara.level.ToString();
            ExpText.text = chara.exp.ToString();
            AtkText.text = "HP:" + chara.maxHp.ToString() + ", ATK:" + chara.atk.ToString();
            
            if( chara.activeSkill != null )
            {
                ActiveSkillNameText.gameObject.SetActive( true );
                ActiveSkillNameText.text = chara.activeSkill.name;
                ActiveSkillLevelTextField.gameObject.SetActive( true );
                ActiveSkillLevelTextField.text = chara.activeSkill.level.ToString();
            }
            else
            {
                ActiveSkillNameText.gameObject.SetActive( false );
                ActiveSkillLevelTextField.gameObject.SetActive( false );
            }

            if( chara.passiveSkillCount > 0 )
            {

                PassiveSkillNameText.gameObject.SetActive( true );
                PassiveSkillNameText.text = chara.passiveSkill( 0 ).name;
                PassiveSkillLevelTextField.gameObject.SetActive( true );
                PassiveSkillLevelTextField.text = chara.passiveSkill( 0 ).level.ToString();
            }
            else
            {
                PassiveSkillNameText.gameObject.SetActive( false );
                PassiveSkillLevelTextField.gameObject.SetActive( false );
            }
        }

        /// <summary>
        /// Validates all fields before changing anything: the level must parse and lie in 1..100,
        /// and the active and passive skill levels must lie in 1..10 when those skills exist. Any
        /// failure returns with the character untouched. The single passive level field is applied
        /// to every passive skill, e.g. 3 passives and input 4 give [4, 4, 4].
        /// </summary>
        private void UpdateChara()
        {
            int level = 0;
            int asLevel = 0;
            List<int> psLevel = new List<int>();

            if( !int.TryParse( LevelTextField.text, out level ) ) return;
            if( level <= 0 || level > 100 ) return;

            if( chara.activeSkill != null )
            {
                if( !int.TryParse( ActiveSkillLevelTextField.text, out asLevel ) ) return;
                if( asLevel <= 0 || asLevel > 10 ) return;
            }

            if( chara.passiveSkillCount > 0 )
            {
                int _psLevel = 0;
                if( !int.TryParse( PassiveSkillLevelTextField.text, out _psLevel ) ) return;
                if( _psLevel <= 0 || _psLevel > 10 ) return;

                for( int i = 0; i < chara.passiveSkillCount; ++i )
                {
                    psLevel.Add( _psLevel );
                }
            }

            chara.SetupSkillLevel( asLevel, psLevel );
            // Experience comes from the per-type table, so it is the total needed to reach the
            // entered level.
            var expspec = dmParams.CharaExpTable( chara.elem.type ).level( level );
            // Raising a Daemon past its current cap moves it to a maten stage. Stages 0 to 3 are
            // checked in order, and the first whose base limit for this rarity is at least the new
            // level is chosen; e.g. with limits 50, 60, 70 and 80, level 65 selects stage 2. The
            // element is swapped to that stage's element number only if it differs.
            if( level > chara.maxLevel && chara.elem.type == dmElementData.ElementType.Daemon && chara.elem.daemon.maten != null )
            {
                bool set = false;
                for( int i = 0; i < 4; ++i )
                {
                    int nextmax = dmElementData.CalcBaseLimitLevelFromRarity( chara.elem.type, chara.elem.baseRarity, i );
                    if( level <= nextmax )
                    {
                        int elemno = chara.elem.daemon.maten.matens[ i ].elementNo;
                        if( chara.elementNo != elemno )
                        {
                            chara.SetElement( elemno );
                        }
                        chara.SetMaten( i );
                        chara.SetLevel( level );
                        chara.SetDefaultMaxLevel();
                        set = true;
                        break;
                    }
                }
                // Above all four limits, the character goes to stage 4 and its max level becomes
                // the entered level itself.
                if( !set )
                {
                    int elemno = chara.elem.daemon.maten.matens[ 4 ].elementNo;
                    if( chara.elementNo != elemno )
                    {
                        chara.SetElement( elemno );
                    }
                    chara.SetMaten( 4 );
                    chara.SetMaxLevel( level );
                }
            }
            chara.SetLevel( level );
            chara.SetExp( expspec.totalexp );
            // Sets up the same list item again so its display reflects the new level and element.
            select_.Setup( chara, OnClickChara );

            UpdateSpec();
        }

        /// <summary>
        /// Copies the selected character as a new one at the entered level, using the same
        /// validation as UpdateChara. Unlike UpdateChara, only the first passive skill gets the
        /// entered level and the others get level 1.
        /// </summary>
        private void Duplicate()
        {
            int level = 0;
            int asLevel = 0;
            List<int> psLevel = new List<int>();

            if( !int.TryParse( LevelTextField.text, out level ) ) return;
            if( level <= 0 || level > 100 ) return;

            if( chara.activeSkill != null )
            {
                if( !int.TryParse( ActiveSkillLevelTextField.text, out asLevel ) ) return;
                if( asLevel <= 0 || asLevel > 10 ) return;
            }

            if( chara.passiveSkillCount > 0 )
            {
                int _psLevel = 0;
                if( !int.TryParse( PassiveSkillLevelTextField.text, out _psLevel ) ) return;
                if( _psLevel <= 0 || _psLevel > 10 ) return;

                psLevel.Add( _psLevel );
                for( int i = 1; i < chara.passiveSkillCount; ++i )
                {
                    psLevel.Add( 1 );
                }
            }

            // Non-Daemon copies keep stage 0 and max level 0. For a Daemon, the first stage whose
            // limit is strictly greater than the level is chosen, so with a stage 0 limit of 50 a
            // level-50 copy goes to stage 1. Past all four limits it is stage 4, with max level
            // equal to the level.
            int matenidx = 0;
            int maxlevel = 0;
            if( chara.elem.type == dmElementData.ElementType.Daemon )
            {
                bool set = false;
                for( int i = 0; i < 4; ++i )
                {
                    maxlevel = dmElementData.CalcBaseLimitLevelFromRarity( dmElementData.ElementType.Daemon, chara.elem.baseRarity, i );
                    if( level < maxlevel )
                    {
                        matenidx = i;
                        set = true;
                        break;
                    }
                }
                if( !set )
                {
                    matenidx = 4;
                    maxlevel = level;
                }
            }

            var expspec = dmParams.CharaExpTable( chara.elem.type ).level( level );
            // The copy keeps the current element number and takes the total experience for its
            // level. Its number comes from NewCharaNo.
            var newchara = dmCharacter.Create( NewCharaNo(), chara.elementNo, expspec.totalexp, level, maxlevel,
                                               0, 0, matenidx, false, false, false );

            var charaitem = Instantiate<CharaListItem>( CharaListPrefab, CharaListContent );
            newchara.SetupSkillLevel( asLevel, psLevel );
            charaitem.Setup( newchara, OnClickChara );
            charaitem.gameObject.SetActive( true );
            // Selects the new item so the spec fields show the copy, then scrolls to the end of
            // the list, where the item was added.
            OnClickChara( charaitem );
            Invoke( "ScrollBottom", 0.1f );
        }

        private void ScrollTop()
        {
            // In a ScrollRect's vertical range, 1 is the top and 0 the bottom.
            CharaListView.verticalNormalizedPosition = 1.0f;
        }

        private void ScrollBottom()
        {
            CharaListView.verticalNormalizedPosition = 0.0f;
        }
        
        /// <summary>
        /// Returns one more than the largest key in the player's character dictionary, e.g. keys 3,
        /// 7 and 5 give 8. With no characters, or only keys at or below 0, it returns 1.
        /// </summary>
        private long NewCharaNo()
        {
            long number = 0;
            foreach( var itr in dmPlayer.Instance.characters )
            {
                if( number < itr.Key ) number = itr.Key;
            }
            return ( number + 1 );
        }

        /// <summary>
        /// Throws a NullReferenceException when select_ is null, which is why the handlers check
        /// select_ first.
        /// </summary>
        private dmCharacter chara { get { return select_.chara; } }
    }
}
