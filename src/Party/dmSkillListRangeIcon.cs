/*
 * Maps a master skill's range kind to one of seven sprites assigned in the inspector, covering
 * all-target, area and single-target kinds for friend and enemy, plus a special kind. A kind with
 * no case in the switch yields null.
 */
using UnityEngine;

namespace Party
{
   public class dmSkillListRangeIcon : MonoBehaviour
    {
        /// <summary>
        /// 全体に味方へのスプライト
        /// </summary>
        public Sprite AllFriendSprite;

        /// <summary>
        /// 全体に敵へのスプライト
        /// </summary>
        public Sprite AllEnemySprite;

        /// <summary>
        /// 範囲に味方へのスプライト
        /// </summary>
        public Sprite RangeFriendSprite;

        /// <summary>
        /// 範囲に敵へのスプライト
        /// </summary>
        public Sprite RangeEnemySprite;

        /// <summary>
        /// 一体に味方へのスプライト
        /// </summary>
        public Sprite OneFriendSprite;

        /// <summary>
        /// 一体に敵へのスプライト
        /// </summary>
        public Sprite OneEnemySprite;

        /// <summary>
        /// 特殊な効果のスプライト
        /// </summary>
        public Sprite SpecialSprite;

        /// <summary>
        /// スキルの範囲のアイコンを取得
        /// </summary>
        /// <param name="skill">マスタースキル</param>
        /// <returns>取得したアイコン</returns>
        public Sprite GetSkillRangeIcon(dmMasterSkillData skill)
        {
            // skill must not be null, since its rangeicon is read directly.
            switch (skill.rangeicon)
            {
                // 全体に敵
                case dmMasterSkillData.RangeIcon.AllEnemy:
                    return AllEnemySprite;

                // 全体に味方
                case dmMasterSkillData.RangeIcon.AllFriend:
                    return AllFriendSprite;

                // 単体に敵
                case dmMasterSkillData.RangeIcon.OneEnemy:
                    return OneEnemySprite;

                // 単体に味方
                case dmMasterSkillData.RangeIcon.OneFriend:
                    return OneFriendSprite;

                // 範囲に敵
                case dmMasterSkillData.RangeIcon.RangeEnemy:
                    return RangeEnemySprite;

                // 範囲に味方
                case dmMasterSkillData.RangeIcon.RangeFriend:
                    return RangeFriendSprite;

                // 特殊
                case dmMasterSkillData.RangeIcon.Special:
                    return SpecialSprite;
            }

            // Reached for any RangeIcon value without a case above, so the caller receives a null
            // sprite.
            return null;
        }
    }
}
