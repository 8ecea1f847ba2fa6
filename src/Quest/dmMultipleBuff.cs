/*
 * Composite buff that holds child buffs in buffs_ and exposes them through IList<dmBuff>. It
 * forwards each of its overridden hooks to every child in list order: work, erase, attacker,
 * defender, attack constancy, move, value update, awake trigger change and effect merge. None of
 * these overrides calls the base implementation. The hooks take HitData, AtkData and MoveData by
 * ref, so each child sees the data as changed by the children before it. With no children, each
 * forwarding hook does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Quest
{
    public class dmMultipleBuff : dmBuff, IList<dmBuff>
    {
        private List<dmBuff> buffs_ = new List<dmBuff>();

        public dmMultipleBuff(dmQuest quest, dmBuffData spec, dmQuestChara chara, int owner, int level, int maxlevel) : base(quest, spec, chara, owner, level, maxlevel)
        {
        }

        /// <summary>
        /// Children run in list order, so Insert or the indexer setter changes the order in which
        /// their effects apply.
        /// </summary>
        public override void AffectWork(dmQuest quest, dmQuestChara chara)
        {
            foreach (var a in buffs_)
            {
                a.AffectWork(quest, chara);
            }
        }


        public override void Erase(dmQuestChara chara)
        {
            foreach (var a in buffs_)
            {
                a.Erase(chara);
            }
        }

        /// <summary>
        /// The same ref data passes through every child in turn, so later children build on earlier
        /// changes.
        /// </summary>
        public override void AffectAttacker(ref dmBuff.HitData data, dmAbilityData ability, dmElementData.DivisionType division, HashSet<string> tags)
        {
            foreach (var a in buffs_)
            {
                a.AffectAttacker(ref data, ability, division, tags);
            }
        }

        public override void AffectDefender(ref dmBuff.HitData data, dmAbilityData ability, dmElementData.DivisionType division, HashSet<string> tags)
        {
            foreach (var a in buffs_)
            {
                a.AffectDefender(ref data, ability, division, tags);
            }
        }

        public override void AffectAttackConstancy(ref dmBuff.AtkData data)
        {
            foreach (var a in buffs_)
            {
                a.AffectAttackConstancy(ref data);
            }
        }

        public override void AffectMove(ref dmBuff.MoveData data)
        {
            foreach (var a in buffs_)
            {
                a.AffectMove(ref data);
            }
        }

        /// <summary>
        /// Replaces the base UpdateValue entirely, so only the children's values are recomputed.
        /// </summary>
        public override void UpdateValue(dmQuest quest, dmQuestChara chara)
        {
            foreach (var a in buffs_)
            {
                a.UpdateValue(quest, chara);
            }
        }

        public override void ChangeAwakeTriggerCond(dmQuest quest, dmQuestChara chara, dmQuestChara owner)
        {
            foreach (var a in buffs_)
            {
                a.ChangeAwakeTriggerCond(quest, chara, owner);
            }
        }
        /// <summary>
        /// Each child adds its effects to the shared bufflist set.
        /// </summary>
        public override void MergeEffect(HashSet<dmResourceData> bufflist)
        {
            foreach (var a in buffs_)
            {
                a.MergeEffect(bufflist);
            }
        }

        /// <summary>
        /// Number of child buffs held.
        /// </summary>
        public int Count
        {
            get
            {
                return buffs_.Count;
            }
        }
        
        public bool IsReadOnly
        {
            get
            {
                // The list members go through an IList cast of buffs_; List<T> reports IsReadOnly
                // as false, so adding and removing children is allowed.
                return ((IList<dmBuff>)buffs_).IsReadOnly;
            }
        }
        
        /// <summary>
        /// An index outside 0 to Count minus 1 throws, as List&lt;T&gt; does.
        /// </summary>
        public dmBuff this[int index]
        {
            get
            {
                return ((IList<dmBuff>)buffs_)[index];
            }
            set
            {
                ((IList<dmBuff>)buffs_)[index] = value;
            }
        }
        
        public int IndexOf(dmBuff item)
        {
            return ((IList<dmBuff>)buffs_).IndexOf(item);
        }
        
        public void Insert(int index, dmBuff item)
        {
            ((IList<dmBuff>)buffs_).Insert(index,item);
        }
        
        public void RemoveAt(int index)
        {
            ((IList<dmBuff>)buffs_).RemoveAt(index);
        }
        
        public void Add(dmBuff item)
        {
            ((IList<dmBuff>)buffs_).Add(item);
        }
        
        public void Clear()
        {
            ((IList<dmBuff>)buffs_).Clear();
        }
        
        public bool Contains(dmBuff item)
        {
            return ((IList<dmBuff>)buffs_).Contains(item);
        }
        
        public void CopyTo(dmBuff[] array, int arrayIndex)
        {
            ((IList<dmBuff>)buffs_).CopyTo(array,arrayIndex);
        }
        
        /// <summary>
        /// Remove, RemoveAt and Clear only drop children from the list; Erase is not called on them
        /// here.
        /// </summary>
        public bool Remove(dmBuff item)
        {
            return ((IList<dmBuff>)buffs_).Remove(item);
        }
        
        public IEnumerator<dmBuff> GetEnumerator()
        {
            return ((IList<dmBuff>)buffs_).GetEnumerator();
        }
        
        /// <summary>
        /// Non-generic enumeration, yielding the same sequence as the generic one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IList<dmBuff>)buffs_).GetEnumerator();
        }
    }
}
