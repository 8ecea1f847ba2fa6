/*
 * Shows a character's HP, attack, realtime-evolution condition and a range diagram. When the
 * character has an active skill, the diagram alternates every three seconds between the attack
 * range and the skill range. Setup stores the character, and the next Update builds the view.
 * Start runs before the first Update, so the sprite and texture created there exist before any
 * diagram is drawn; every redraw reuses them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace CharaDialog
{
    public class dmCenterWindow : MonoBehaviour
    {
        public TextMeshProUGUI MaxHpText;
        public TextMeshProUGUI AtkText;
        public Image AttackRangeTextImage;
        public Image AttackRangeImage;
        public TextMeshProUGUI AttackAttrText;
        public GameObject RealtimeEvolveObject;
        public TextMeshProUGUI RealtimeEvolveCondText;
        public Sprite AttackRangeTitleSprite;
        public Sprite SkillRangeTitleSprite;
        public Sprite AllRangeAttackSprite;
        public Sprite AllRangeHealSprite;
        private Sprite atk_range_sprite;
        private Texture2D atk_range_texture;
        private dmCharacter chara_;
        private bool initialized_ = false;
        private bool attack_range_ = false;
        /// <summary>
        /// Time of the last diagram draw; 0 stops the alternation, which is the case for a
        /// character with no active skill.
        /// </summary>
        private float range_swap_time_ = 0;

        public void Setup(dmCharacter chara)
        {
            this.chara_ = chara;
            this.initialized_ = false;
        }

        private void Start()
        {
            dmAbilityRangeDrawer.InitRange(out this.atk_range_sprite, out this.atk_range_texture);
        }

        private void Update()
        {
            if (!this.initialized_ && this.chara_ != null)
            {
                this.Initialize();
            }
            // A diagram drawn at t=10 is swapped at the first frame with t≥13.
            if(range_swap_time_ != 0 && Time.time >= range_swap_time_ + 3.0f)
            {
                if (attack_range_)
                {
                    SetAttackRange();
                }
                else
                {
                    SetSkillRange();
                }
            }
        }

        private void Initialize()
        {
            this.MaxHpText.text = this.chara_.maxHp.ToString();
            this.AtkText.text = this.chara_.atk.ToString();

            //リアルタイム進化
            if (this.chara_.CanRealtimeEvolve)
            {
                // An unacquired condition shows the placeholder "不明" instead of the explanation.
                this.RealtimeEvolveCondText.text = this.chara_.elem.realtimeEvolve.alreadyAcquireFlag ? this.chara_.elem.realtimeEvolve.formattedExplain : "不明";
                this.RealtimeEvolveObject.SetActive(true);
            }
            else
            {
                this.RealtimeEvolveObject.SetActive(false);
            }


            SetAttackRange();

            this.initialized_ = true;
        }

        private void SetAttackRange()
        {
            var data = dmAbilityRangeDrawer.MaxAbilityRange(this.chara_.attack);
            // Without elem data, a chip max of 1 and a zero chip size are used.
            var chip_max = chara_.elem != null ? chara_.elem.chipMax : 1;
            var chip_size = chara_.elem != null ? chara_.elem.chipSize : dmChipPos.zero;
            AttackRangeTextImage.sprite = AttackRangeTitleSprite;
            dmAbilityRangeDrawer.SetRange(data, chip_max, chip_size, AttackRangeImage, this.atk_range_sprite, this.atk_range_texture, chara_.elemtype != dmElementData.ElementType.Enemy, AllRangeAttackSprite, AllRangeHealSprite);
            dmAbilityRangeDrawer.SetRangeText(chara_, data, AttackAttrText);
            // attack_range_ false means the next swap draws the skill range.
            range_swap_time_ = this.chara_.activeSkill == null ? 0 : Time.time;
            attack_range_ = false;
        }

        private void SetSkillRange()
        {
            var data = dmAbilityRangeDrawer.MaxAbilityRange(this.chara_.activeSkill);
            var chip_max = chara_.elem != null ? chara_.elem.chipMax : 1;
            var chip_size = chara_.elem != null ? chara_.elem.chipSize : dmChipPos.zero;
            AttackRangeTextImage.sprite = SkillRangeTitleSprite;
            dmAbilityRangeDrawer.SetRange(data, chip_max, chip_size, AttackRangeImage, this.atk_range_sprite, this.atk_range_texture, chara_.elemtype != dmElementData.ElementType.Enemy, AllRangeAttackSprite, AllRangeHealSprite);
            dmAbilityRangeDrawer.SetRangeText(chara_, data, AttackAttrText);
            // The skill view always schedules a return to the attack view, so the two keep
            // alternating.
            range_swap_time_ = Time.time;
            attack_range_ = true;
        }
    }
}
