/*
 * Marks a spot that steers friendly units, either toward a fixed map tile or toward a unit
 * identified by its object number. The Create overloads build it from a unit, a tile or a world
 * position, and record quest.stateLap as the start time. The constructor spawns a prefab from a
 * bundle that Load must already have loaded. Update makes the stone follow the tracked unit, and
 * marks it finished when that unit disappears or when the time limit passes. AffectWork is asked
 * per unit: it makes the unit attack the tracked unit when that is a valid, reachable target, and
 * otherwise sends it to the stone's tile.
 */
namespace Quest
{
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// 指定の座標まで誘導する導き石
    /// </summary>
    public class dmGuideStone {
        /// <summary>
        /// The element identifier that both Load and CreateObject look up in the element data set.
        /// </summary>
        const string ElementId = "O9041_LeatStone";
        GameObject gameObject_;
        /// <summary>
        /// Zero means the stone marks a tile rather than a unit; Update and AffectWork branch on
        /// this.
        /// </summary>
        int objNo_;
        dmChipPos chipPos_;
        float startTime_;
        float limitTime_;
        bool finished_;

        #region property
        public GameObject gameObject {
            get => gameObject_;
        }

        public int objNo {
            get => objNo_;
        }

        public dmChipPos chipPos {
            get => chipPos_;
        }

        public bool finished {
            get => finished_;
        }
        #endregion

        #region Initialize

        /// <summary>
        /// The constructor is private, so instances come only from Create; CreateObject reads none
        /// of the fields set after it.
        /// </summary>
        dmGuideStone(dmQuest quest, int objNo, dmChipPos chipPos, Vector3 worldPos, Quaternion quat, float startTime, float limitTime) {
            CreateObject(worldPos, quat);
            objNo_ = objNo;
            chipPos_ = chipPos;
            startTime_ = startTime;
            limitTime_ = limitTime;
        }

        public static dmGuideStone Create(dmQuest quest, dmQuestChara chara, float limitTime) {
            // A stone that follows a unit starts on that unit's tile, world position and rotation.
            return new dmGuideStone(quest, chara.objectNo, chara.chipPos, chara.transform.position, chara.transform.rotation, quest.stateLap, limitTime);
        }

        public static dmGuideStone Create(dmQuest quest, dmChipPos pos, float limitTime) {
            var wpos = quest.map.ChipPos2World(pos);
            // A tile stone carries object number 0 and is placed at the map's world position for
            // that tile, with no rotation.
            return new dmGuideStone(quest, 0, pos, wpos, Quaternion.identity, quest.stateLap, limitTime);
        }

        public static dmGuideStone Create(dmQuest quest, Vector3 pos, float limitTime) {
            // The object sits at the exact world position, while chipPos holds the tile it falls
            // on.
            var cpos = quest.map.World2ChipPos(pos);
            return new dmGuideStone(quest, 0, cpos, pos, Quaternion.identity, quest.stateLap, limitTime);
        }
        #endregion

        /// <summary>
        /// 更新
        /// </summary>
        public void Update(dmQuest quest) {
            if (objNo != 0) {
                var chara = quest.charaByObjNo(objNo);
                // If the tracked unit is gone, the stone ends at once and the time check is
                // skipped.
                if (chara == null) {
                    finished_ = true;
                    return;
                }
                if (gameObject_ != null) {
                    gameObject_.transform.position = chara.transform.position;
                    // The tile is recomputed from the followed position, so AffectWork sends units
                    // to where the tracked unit stands now.
                    chipPos_ = quest.map.World2ChipPos(gameObject_.transform.position);
                }
            }

            // The comparison is strict: with start 10 and limit 5, the stone ends on the first
            // update where stateLap exceeds 15.
            if (quest.stateLap > (startTime_ + limitTime_)) {
                finished_ = true;
            }
        }

        #region object and quest
        /// <summary>
        /// リソース読み込み
        /// </summary>
        public static IEnumerator Load() {
            var elem = dmElementDataSet.Get().Find(ElementId);
            if (elem != null) {
                // Loads the bundle that holds the prefab. CreateObject only fetches the prefab, so
                // without this load no object is spawned.
                yield return dmBundleManager.Get().LoadBundle("model/", elem.bundle, null);
            }
        }

        /// <summary>
        /// オブジェクト作成
        /// </summary>
        /// <param name="pos"></param>
        public void CreateObject(Vector3 pos, Quaternion quat) {
            // A second call never creates a second object.
            if (gameObject_ != null) return;
            var elem = dmElementDataSet.Get().Find(ElementId);
            if (elem == null) return;

            var prefab = dmBundleManager.Get().GetPrefab("model/", elem.bundle, elem.prefab);
            if (prefab != null) {
                gameObject_ = UnityEngine.Object.Instantiate(prefab, pos, quat);
                var effect = gameObject_.GetComponentInChildren<ParticleSystem>();
                if (effect != null) {
                    effect.Play();
                }
            }
        }

        /// <summary>
        /// オブジェクトを破棄する
        /// </summary>
        public void ClearObject() {
            if (gameObject_ != null) {
                UnityEngine.Object.Destroy(gameObject_);
                gameObject_ = null;
            }
        }

        /// <summary>
        /// 行動へ影響する。影響を受けたならtrue
        /// </summary>
        public bool AffectWork(dmQuestChara chara) {
            if (finished) return false;
            // Only friendly units are steered; returning false leaves the unit's own behaviour in
            // place.
            if (chara.side != (int)QuestCharaSide.Friend) return false;

            if (objNo != 0) {
                // The unit is already attacking the tracked unit, so nothing changes and false is
                // returned.
                if (chara.attackTargetNo == objNo) return false;
                var target = chara.quest.charaByObjNo(objNo);
                if (target == null) return false;

                var attack = chara.targetIsFriend();
                // If the tracked unit is a valid target but no attack route exists, neither branch
                // runs and false is returned, so the unit is not moved either.
                if (dmQuestChara.IsTarget(chara, target, attack)) {
                    if (chara.HasAttackableRoute(target)) {
                        chara.SetAttackTarget(target);
                        return true;
                    }

                } else if ((chara.moveTarget.HasValue == false || chara.moveTarget.Value != chipPos)) {
                    chara.SetMoveTarget(chipPos);
                    // Returns true only if a move target was set and it is not the tile the unit
                    // already stands on.
                    return chara.moveTarget.HasValue && (chara.moveTarget.Value != chara.chipPos);
                }
            }
            else if ((chara.moveTarget.HasValue == false || chara.moveTarget.Value != chipPos)) {
                chara.SetMoveTarget(chipPos);
                return chara.moveTarget.HasValue && (chara.moveTarget.Value != chara.chipPos);
            }

            return false;
        }
        #endregion
    }
}
