/*
 * Implements a master skill that moves friendly units from one map cell to another in two picks:
 * the first cell chooses the units and the second chooses the destination. CanSelectable gates
 * each pick. Select records the positions and keeps the chosen units by object number in
 * selectCharas, and Exec drops units that have left the Run state. Commit pays mana, then either
 * plays the effect prefab through a coroutine that shrinks the units, relocates them midway and
 * grows them back, or relocates them at once. Cancel and WarpDone both end the units' warphole
 * action and empty the list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Quest
{
    public class dmMsWarpHole : dmMasterSkillBase
    {
        #region Common

        /// <summary>
        /// Holds object numbers, not references, of the units picked at the first cell. Each use
        /// looks the unit up again and skips units that are gone or not running.
        /// </summary>
        List<int>       selectCharas = new List<int>();
        /// <summary>
        /// True when every unit picked at the first cell can stack, and it decides which
        /// destination cells are legal. Select sets it, so the second pick depends on the first
        /// pick having been made.
        /// </summary>
        bool            canStack_;
        dmChipPos       fromPos_ = new dmChipPos();
        dmChipPos       warpPos_ = new dmChipPos();

        public dmMsWarpHole(dmMasterSkillData spec, int level)
            : base(spec, level)
        {
            // Points the skill data at friendly targets; this writes to the spec object that is
            // passed in.
            spec.targetArea = dmMasterSkillData.TargetArea.Friend;
        }

        public override bool CanSelectable(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
        {
            if (!floor.InGameField(pos))
            {
                return false;
            }

            bool result = true;
            int count = 0;

            // Index 0 is the source cell and index 1 is the destination. Any other index leaves
            // count at zero, so it returns false.
            switch (index) {
                case 0:
                    // Walks every unit stacked on the cell. One unselectable unit rejects the
                    // whole cell, and an empty cell leaves count at zero, so at least one unit
                    // must pass and none may fail.
                    for (dmQuestChara c = floor.charamap(pos); c != null; c = c.nextchara(pos))
                    {
                        if (isCanSelectable(c))
                        {
                            ++count;
                        }
                        else
                        {
                            quest.DebugLog("Can't Select By:" + c.spec.name);
                            result = false;
                        }
                    }
                    break;
                case 1:
                    // Stacking units may land on an empty cell or on a cell whose units are all
                    // friendly and stackable. Count is forced to 1 so that an empty cell passes.
                    if (canStack_)
                    {
                        count = 1;
                        for (dmQuestChara c = floor.charamap(pos); c != null; c = c.nextchara(pos))
                        {
                            if (c.side != dmQuestChara.FRIEND_SIDE || !c.spec.canStack)
                            {
                                result = false;
                            }
                        }
                    }
                    else
                    {
                        count = 1;
                        // Non-stacking units need an empty destination.
                        result = (floor.charamap(pos) == null);
                    }
                    break;
            }

            return (count > 0) ? result : false;
        }

        public override int ChipPosSelectCount()
        {
            return 2;
        }

        public override bool Click(dmQuest quest)
        {
            // Commit repeats this mana check before it spends anything.
            if (quest.mana < spec.cost(count))
            {
                return false;
            }

            // The skill is offered only when at least one unit on the floor passes
            // isCanSelectable.
            int selectable = 0;
            foreach (dmQuestChara c in quest.floor.charas)
            {
                if (isCanSelectable(c))
                {
                    ++selectable;
                }
            }

            return (selectable > 0);
        }

        public override void Exec(dmQuest quest, dmFloor floor, dmChipPos pos, bool selected, int index)
        {
            if (!selected)
            {
                return;
            }

            // Walks backwards so that RemoveAt does not shift entries that have not been visited
            // yet. Units that vanished or left Run between picks are dropped.
            for (int i = selectCharas.Count - 1; i >= 0; --i)
            {
                dmQuestChara c = quest.charaByObjNo(selectCharas[i]);
                if (c == null || c.state != dmQuestChara.State.Run)
                {
                    selectCharas.RemoveAt(i);
                }
            }

            // If every picked unit dropped out before the destination pick, the panel selection is
            // cancelled, because nothing would be left to move.
            if (index == 1 && selectCharas.Count == 0)
            {
                quest.panelController.Cancel();
            }
        }

        public override void Display(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
        {
            base.Display(quest, floor, pos, index);
        }

        public override void ExecContinue(dmQuest quest)
        {
            // Continuing is handled as a cancel: the units are restored to full size and the list
            // is emptied.
            Cancel(quest);
        }

        public override void Init(dmQuest quest, int index)
        {
            base.Init(quest, index);
            // Clearing here discards units from an earlier use but does not end their warphole
            // action; Cancel and WarpDone do that.
            selectCharas.Clear();
        }

        public override void Select(dmQuest quest, dmFloor floor, dmChipPos pos, int index)
        {
            dmDebug.Log("warp:" + pos.ToString());
            switch (index)
            {
                case 0:
                    // fromPos_ is used only to place the second effect instance in Commit.
                    fromPos_ = pos;
                    // Starts true and is ANDed once per picked unit. If no unit on the cell is
                    // selectable, it stays true.
                    canStack_ = true;
                    for (dmQuestChara c = floor.charamap(pos); c != null; c = c.nextchara(pos))
                    {
                        if (isCanSelectable(c))
                        {
                            dmDebug.Log("select:" + c.name);
                            // Each picked unit stops attacking and enters the warphole action
                            // until WarpDone or Cancel finishes it.
                            c.CancelAttack();
                            c.StartAction("warphole");
                            selectCharas.Add(c.objectNo);
                            canStack_ = canStack_ && c.spec.canStack;
                        }
                    }
                    break;
                case 1:
                    dmDebug.Log("target:" + pos.ToString());
                    warpPos_ = pos;
                    break;
            }
        }

        public override void Commit(dmQuest quest)
        {
            dmDebug.Log("warp commit");
            // Without enough mana, the skill ends through ClearObject without paying. This branch
            // does not clear selectCharas.
            if (quest.mana < spec.cost(count))
            {
                ClearObject(quest);
                return;
            }

            quest.UseMana(spec.cost(count));
            ++count_;

            if (prefab_ != null)
            {
                // o1 is placed at the destination and o2 at the source. Only o1 sets the duration.
                GameObject o1 = Object.Instantiate(prefab_, quest.map.ChipPos2World(warpPos_), Quaternion.identity);
                GameObject o2 = Object.Instantiate(prefab_, quest.map.ChipPos2World(fromPos_), Quaternion.identity);
                // The duration comes from a PlayableDirector on o1 if there is one. Otherwise it
                // is the longest particle system duration under o1, and the particles under both
                // instances are started. When a director is found, no particles are played here.
                UnityEngine.Playables.PlayableDirector pd = o1.GetComponent<UnityEngine.Playables.PlayableDirector>();
                float duration = 0;
                if (pd != null)
                {
                    duration = (float)pd.duration;
                }
                else
                {
                    ParticleSystem[] ps = o1.GetComponentsInChildren<ParticleSystem>();
                    if (ps != null && ps.Length > 0)
                    {
                        foreach (ParticleSystem p in ps)
                        {
                            p.Play(true);
                            if (p.main.duration > duration)
                            {
                                duration = (float)p.main.duration;
                            }
                        }

                        ParticleSystem[] ps2 = o2.GetComponentsInChildren<ParticleSystem>();
                        foreach (ParticleSystem p in ps2)
                        {
                            p.Play(true);
                        }
                    }
                }

                // A positive duration suspends the quest and passes control to the coroutine,
                // which resumes it. A zero duration moves the units at once and removes both
                // effects.
                if (duration > 0)
                {
                    quest.SetSuspended();
                    quest.StartCoroutine(WaitForAwake(quest, o1, o2, duration));
                }
                else
                {
                    Awake(quest);
                    WarpDone(quest);
                    Object.DestroyImmediate(o1);
                    Object.DestroyImmediate(o2);
                }

            }
            else
            {
                // Without a prefab, the units move at once with no scaling.
                Awake(quest);
                WarpDone(quest);
            }

        }

        IEnumerator WaitForAwake(dmQuest quest, GameObject obj1, GameObject obj2, float duration)
        {
            // The effect is split into two equal halves. For a duration of 2, half is 1: the units
            // shrink from scale 1 to 0 over the first second, move, then grow back over the next
            // second.
            float start = Time.time;
            float now = start;
            float half = duration * 0.5f;
            float awake = now + half;
            float done = now + duration;

            var curve = AnimationCurve.EaseInOut(0, 1f, half, 0);
            Transform t1 = obj1.transform;
            Transform t2 = obj2.transform;
            // Time is sampled before the curve is evaluated, so the last frame of a phase can land
            // past half and read the curve at or beyond its end.
            while (now < awake)
            {
                now = Time.time;
                float scale = curve.Evaluate(now - start);
                SetScale(quest, scale);
                yield return null;
            }
            // Units are relocated at the midpoint, when they are at their smallest.
            Awake(quest);

            // The second phase starts at the time the first one actually ended while done stays
            // fixed, so the second phase can be slightly shorter than half.
            start = now;
            curve = AnimationCurve.EaseInOut(0, 0, half, 1f);
            while (now < done)
            {
                now = Time.time;
                float scale = curve.Evaluate(now - start);
                SetScale(quest, scale);
                yield return null;
            }
            // Forces full size in case the last sampled frame stopped short of 1.
            SetScale(quest, 1f);

            WarpDone(quest);
            Object.DestroyImmediate(obj1);
            Object.DestroyImmediate(obj2);
            // Pairs with SetSuspended in Commit and runs only after the units are finished and
            // both effects are destroyed.
            quest.SetResume();
        }

        void Awake(dmQuest quest)
        {
            // Units that disappeared or stopped running during the effect are left where they are.
            foreach (int c in selectCharas)
            {
                dmQuestChara chara = quest.charaByObjNo(c);
                if (chara == null || chara.state != dmQuestChara.State.Run)
                {
                    continue;
                }

                chara.SetWarp(warpPos_);
            }
        }

        void WarpDone(dmQuest quest)
        {
            foreach (int c in selectCharas)
            {
                dmQuestChara chara = quest.charaByObjNo(c);
                if (chara == null || chara.state != dmQuestChara.State.Run)
                {
                    continue;
                }

                chara.FinishAction("warphole");
            }
            // Emptying the list means a later Cancel touches no unit.
            selectCharas.Clear();
        }

        void SetScale(dmQuest quest, float scale)
        {
            Vector3 s = new Vector3(scale, scale, scale);
            foreach (int c in selectCharas)
            {
                dmQuestChara chara = quest.charaByObjNo(c);
                if (chara == null)
                {
                    continue;
                }

                if (chara.state != dmQuestChara.State.Run)
                {
                    // A unit that is no longer running is set back to normal size instead of
                    // following the animation.
                    chara.gameObject.transform.localScale = Vector3.one;
                    continue;
                }

                chara.gameObject.transform.localScale = s;
            }
        }

        public override void Cancel(dmQuest quest)
        {
            // Unlike Awake and WarpDone, this does not check state, so every unit still found is
            // reset to full size and leaves the warphole action.
            foreach (int c in selectCharas)
            {
                dmQuestChara chara = quest.charaByObjNo(c);
                if (chara != null)
                {
                    chara.gameObject.transform.localScale = Vector3.one;
                    chara.FinishAction("warphole");
                }

            }
            selectCharas.Clear();
        }

        bool isCanSelectable(dmQuestChara c)
        {
            // A unit that is being knocked back can never be picked.
            if (c.isKnockbackMoving)
            {
                return false;
            }
            // Only friendly, single-chip, non-gate units that are not helper units qualify.
            return (c.side == dmQuestChara.FRIEND_SIDE && c.spec.chipMax == 1 && c.spec.type != dmElementData.ElementType.Gate && !c.isHelpChara);
        }
        #endregion
    }
}
