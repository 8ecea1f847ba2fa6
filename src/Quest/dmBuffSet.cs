/*
 * Keeps one character's buffs and debuffs, and the looping effect objects they show. When an
 * unfinished buff with the same number is applied again, its end timing is refreshed instead of a
 * second entry being added. Add and SetClearOnDependency set the darty_ flag; Update reads and
 * clears it, recomputes buff values only when it was set, drops buffs whose CheckAlive fails, and
 * matches the effect objects to the ones the remaining buffs ask for. The static MakeBuff picks
 * the concrete buff class from the table loaded by the SetupBuffMap coroutine, or from a fixed id
 * list when that table is absent, and otherwise from spec.type. The Affect methods fold every buff
 * into one data struct and report the resulting ratios to the quest's max trigger conditions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Serialize;
using UnityEngine;
using System.Collections;
using UnityEngine.Playables;

namespace Quest
{
	//---------------------------------------------------------------
	/// <summary>
	/// バフセット.
	/// </summary>
	public class dmBuffSet : IEnumerable<dmBuff>
	{
		/// <summary>
		/// Entries stay in insertion order; finished buffs stay here until Update removes them.
		/// </summary>
		private List<dmBuff> buffs_ = new List<dmBuff>();
		/// <summary>
		/// At most one instance per resource, parented under the character, however many buffs ask
		/// for that resource.
		/// </summary>
		Dictionary<dmResourceData, GameObject> effects_ = new Dictionary<dmResourceData, GameObject>();
        /// <summary>
        /// Goes up only when a new debuff entry is added, not when an existing one is refreshed;
        /// nothing in this class lowers or resets it, Clear included.
        /// </summary>
        int totalDebuffCount_;    //デバフの獲得した数

        //---------------------------------------------------------------
        /// <summary>
        /// カウント.
        /// </summary>
		public int Count { get { return buffs_.Count; } }

        /// <summary>
        /// デバフの獲得した数.
        /// </summary>
        public int TotalDebuffCount { get { return totalDebuffCount_; } }
		//---------------------------------------------------------------
		/// <summary>
		/// バフ取得.
		/// </summary>
		public dmBuff this[int index] { get { return buffs_[index]; } }
        /// <summary>
        /// 指定のバフIDがあるか調べる
        /// </summary>
        /// <param name="buffno"></param>
        /// <returns></returns>
        public bool Contains(int buffno) {
            // Plain linear scan that does not check isFinished, so a finished buff still in the
            // list also counts as present.
            foreach (var buff in buffs_ ) {
                if (buff.spec.no == buffno) {
                    return true;
                }
            }
            return false;
        }
        //---------------------------------------------------------------
        /// <summary>
        /// 追加.
        /// </summary>
        public dmBuff Add(dmQuest quest, dmBuffData spec, dmQuestChara chara, dmQuestChara owner, int level, int maxlevel)
		{
			// Only an unfinished buff with the same spec.no counts as a duplicate; if the match is
			// finished, a fresh instance is added next to it.
			foreach (var buff in buffs_) {
				if ((spec.no == buff.spec.no) && !buff.isFinished) {
                    // 重複(更新OK)
                    if (chara.visible && spec.se != null) {
                        quest.se.PlayAttack(spec.se);
                    }
                    // A refresh keeps the existing instance, so darty_, the debuff counter and the
                    // TotalDebuffCount trigger are all left unchanged.
                    buff.SetupEndTiming(quest, chara, level, maxlevel);
					return buff;
				}
			}

			// A null owner is logged as unknown and passed to MakeBuff as object number 0.
			Debug.Log("[Awake Buff]" + "spec:" + spec + ", to:" + chara + ", from:" + ((owner != null) ? owner.ToString() : "unknown") + ", at:" + quest.stateLap);
			//バフ作成.
			var buff_ = MakeBuff(quest, spec, chara, (owner != null) ? owner.objectNo : 0, level, maxlevel);

            //効果発生のトリガー条件逆置換
            buff_.ChangeAwakeTriggerCond(quest, chara, owner);

            // darty_ makes the next Update call UpdateValue on every live buff, and lets the
            // caller see the change through its return value.
            buffs_.Add(buff_);
            //出っぱなしの効果更新.
            darty_ = true;

            //acbは常に鳴らせない
            if (chara.visible && spec.se != null) {
                quest.se.PlayAttack(spec.se);
            }
            //デバフの獲得数増える
            if (spec.debuff) {
                // Adds 1 to the TotalDebuffCount trigger for the receiving character's side,
                // element, tags and object number.
                quest.ChangeAddTriggerCond(
                    dmTrigger.TotalDebuffCount,
                    chara.side,
                    chara.baseElementNo,
                    chara.spec.tags,
                    chara.objectNo,
                    0, null, 1);
                ++totalDebuffCount_;
            }


            return buff_;
		}
        //---------------------------------------------------------------
        /// <summary>
        /// 追加.
        /// </summary>
        public dmBuff Add(dmQuest quest, dmBuff buff, dmQuestChara chara, dmQuestChara owner, int level, int maxlevel)
		{
			// Same merge rule as the spec-based Add, but the caller supplies a ready-made
			// instance; on a duplicate that instance is dropped and the existing one is returned.
			foreach (var buff_ in buffs_) {
				if ((buff.spec.no == buff_.spec.no) && !buff_.isFinished) {
                    // 重複(更新OK)
                    if (chara.visible && buff_.spec.se != null) {
                        quest.se.PlayAttack(buff_.spec.se);
                    }
                    buff_.SetupEndTiming(quest, chara, level, maxlevel);
					return buff_;
				}
			}
            // No MakeBuff call here, so the caller's object is stored as it is.
            buff.ChangeAwakeTriggerCond(quest, chara, owner);
            buffs_.Add(buff);
			//出っぱなしの効果更新.
			darty_ = true;

            //acbは常に鳴らせない
            if (chara.visible && buff.spec.se != null) {
                quest.se.PlayAttack(buff.spec.se);
            }
            //デバフの獲得数増える
            if (buff.spec.debuff) {
                quest.ChangeAddTriggerCond(
                    dmTrigger.TotalDebuffCount,
                    chara.side,
                    chara.baseElementNo,
                    chara.spec.tags,
                    chara.objectNo,
                    0, null, 1);
                ++totalDebuffCount_;
            }
            return buff;
		}

        //---------------------------------------------------------------
        /// <summary>
        /// バッファを終了させる.
        /// </summary>
		public bool RemoveAt(int i)
		{
			// An out-of-range index returns false and changes nothing.
			if (i < 0 || buffs_.Count <= i)
				return false;

			// Only marks the buff finished; the entry leaves the list in Update, and only for
			// buffs whose CheckAlive returns false.
			buffs_[i].SetFinished();

			//出っぱなしの効果を更新する必要はない.
			return true;
		}

		//---------------------------------------------------------------
		/// <summary>
		/// 再計算フラグ
		/// </summary>
		public void SetDarty()
		{
			darty_ = true;
		}
        //-----------------------------------------------------------
        /// <summary>
        /// オブジェクトの消去によって終了するバフを設定する.
        /// </summary>
        public void SetClearOnDependency(int objectNo)
        {
            //Statusによる発動ユーザーが消えてしまうバフのフラグをみておく
            foreach (var buff in buffs_)
            {
                // Every buff sees the object number, whether or not it depends on it; the flag set
                // below makes the next Update recompute values.
                buff.SetClearOnDependency(objectNo);
            }

            // やり直す
            darty_ = true;
        }

        //---------------------------------------------------------------
        /// <summary>
        /// 更新.
        /// </summary>
		public bool Update(dmQuest quest, dmQuestChara chara)
		{
			// ret starts as the dirty flag and also becomes true when any buff vanishes, telling
			// the caller that the buff state changed.
			var ret = darty_;
			darty_ = false;

			//返却前にエフェクトセットアップ.
			var setup_effects = new HashSet<dmResourceData>();

			//バフの死亡チェック.
            chara.ResetResurrectBuff();     //buffの状態に依存するかもなので
            //生存しているバフをチェック.
            for (var i = buffs_.Count - 1; 0 <= i; i--)
			{
				// Walking from the end lets RemoveAt(i) drop an entry without moving the ones
				// still to visit. ret is read for each entry, so after a vanish at a higher index,
				// UpdateValue runs for all lower entries; e.g. with three buffs and index 2 gone,
				// indexes 1 and 0 get UpdateValue.
				if (buffs_[i].CheckAlive(quest, chara))
				{
					//更新チェック.
					//エフェクトセットアップの更新を見極めたい.
					if (ret)
						buffs_[i].UpdateValue(quest, chara);
					// Only buffs whose Affect returns true add their effect resources to the
					// required set.
					if (buffs_[i].Affect(quest, chara))
						buffs_[i].MergeEffect(setup_effects);
				}
				else  //消える時の
				{
					// ClearObject runs before the removal so the buff can undo its work on the
					// character while it is still reachable.
					Debug.Log("[Vanish Buff]" + "spec:" + buffs_[i].spec + ", chara:" + chara + ", at:" + quest.stateLap);
					//終了する.
					buffs_[i].ClearObject(chara);
					//リストから削除.
					buffs_.RemoveAt(i);
                    //必要なエフェクトが変わったので消滅させる.
					ret = true;
				}
			}
			{
				// Keys to delete go into a separate list because effects_ cannot be changed while
				// its Keys are being enumerated.
				var tmp = new List<dmResourceData>();
				foreach (var key in effects_.Keys)
				{
					// An effect that is still needed is kept and snapped to the character's pose;
					// removing it from setup_effects stops it from being created a second time
					// below.
					if (setup_effects.Contains(key))
					{	//位置合わせ.
						effects_[key].transform.SetPositionAndRotation(
							chara.transform.position,
							chara.transform.rotation);
						setup_effects.Remove(key);
					}
					else
					{
						//そもそも必要ない.
						tmp.Add(key);
					}
				}
				//必要のないエフェクトを削除する.
				foreach (var key in tmp)
				{
					// Destroy also takes the instance out of the scene, not only out of the
					// dictionary.
					GameObject.Destroy(effects_[key]);
					effects_.Remove(key);
				}
			}

			// What is left in setup_effects are resources that have no instance yet.
			foreach (var setpair in setup_effects)
			{
				// A missing prefab is skipped without being recorded, so later Updates try to load
				// it again.
				var effect_asset = dmBundleManager.Get().GetPrefab(setpair);
				if (effect_asset == null)
					continue;
				// Any exception here is swallowed; nothing is recorded, so the same resource is
				// tried again on a later Update.
				try
				{
					//プレファブのインスタンスを作成する.
					var obj = GameObject.Instantiate<GameObject>(effect_asset, chara.transform, false);
					//エフェクトNullチェック.
					if (obj != null)
					{
						PlayEffect(obj);
						effects_.Add(setpair, obj);
					}
				}
				catch{}
			}

			// True when values were recomputed or a buff vanished this call.
			return ret;
		}

        /// <summary>
        /// エフェクトを再生する
        /// </summary>
        /// <param name="effect"></param>
        private void PlayEffect(GameObject effect)
        {
            //イメージの再生
            var playableDirector = effect.GetComponent(typeof(PlayableDirector)) as PlayableDirector;
            // A PlayableDirector takes priority and loops its own asset; ParticleSystems are
            // started one by one only when there is no director.
            if (playableDirector != null)
            {
                playableDirector.Play(playableDirector.playableAsset as PlayableAsset, DirectorWrapMode.Loop);
            }
            else
            {
                var particles = effect.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem ps in particles)
                {
                    ps.Play();
                }
            }
        }
        //---------------------------------------------------------------
        /// <summary>
        /// 死滅.
        /// </summary>
        public void Clear(dmQuestChara chara)
		{
			//終了する.
			foreach (var buff in buffs_)
			{
				// Each buff undoes its work on the character before both collections are emptied;
				// darty_ and the debuff counter keep their values.
				buff.ClearObject(chara);
            }
            foreach (var e in effects_)
            {
                GameObject.Destroy(e.Value);
            }

            this.buffs_.Clear();
            this.effects_.Clear();
		}


        //---------------------------------------------------------------
        /// <summary>
        /// バフマッピングをセットアップ.
        /// </summary>
        public static System.Collections.IEnumerator SetupBuffMap()
        {
            // Loads only while the table is null. If the asset or its data is null, buffMap stays
            // null and MakeBuff keeps using the fixed id list; running the coroutine again
            // retries. It must finish before MakeBuff for the table to take effect.
            if (buffMap == null)
            {
                yield return dmBundleManager.Get().LoadAsset(
                    "scene/", "buff_map", "buff_map",
                    new Action<StringTableObject, bool, string>(
                        (StringTableObject obj, bool r, string m) => {
                            if (obj != null && obj.data != null) {
                                buffMap = obj.data.GetTable();
                            }
                        }));
            }
        }

        /// <summary>
        /// バフIDからBuffタイプへのマッピング
        /// </summary>
        static Dictionary<string, string> buffMap = null;

        /// <summary>
        /// バフの中身がまだ実装途中なので，とりあえずBuffIDをIF enum化する
        /// </summary>
        static Dictionary<string, int> buffTypeIndex = null;     //buff convert index
        /// <summary>
        /// Values are stored as ints in buffTypeIndex and cast back in the switch in MakeBuff.
        /// </summary>
        enum BuffCI {
            Slime,
            AttackUp,
            AdrenalineRush,
            ExpandAttack,
            EnemyCountUp,
            TimeUp,
            AdversityUp,
        };

		//---------------------------------------------------------------
		/// <summary>
		/// バフ作成.
		/// </summary>
		public static dmBuff MakeBuff(dmQuest quest, dmBuffData spec, dmQuestChara chara, int owner, int level, int maxlevel)
		{
            //バフマッピングがある場合
            if (buffMap != null) {
                string data = null;
                // When the table is loaded, an id missing from it, or a type name missing from
                // buffTypeIndex, goes straight to the spec.type switch; the fixed id list below is
                // not checked in that case.
                if (buffMap.TryGetValue(spec.id, out data) && data != null) {
                    if (buffTypeIndex == null) {
                        // Built on first use and then reused by every later call.
                        buffTypeIndex = new Dictionary<string, int>() {
                            { "Slime", (int)BuffCI.Slime },
                            { "AttackUp", (int)BuffCI.AttackUp },
                            { "AdrenalineRush", (int)BuffCI.AdrenalineRush },
                            { "ExpandAttack", (int)BuffCI.ExpandAttack },
                            { "EnemyCountUp", (int)BuffCI.EnemyCountUp },
                            { "TimeUp", (int)BuffCI.TimeUp },
                            { "AdversityUp", (int)BuffCI.AdversityUp },
                        };
                    }
                    int bi = 0;
                    if (buffTypeIndex.TryGetValue(data, out bi)) {
                        switch ((BuffCI)bi) {
                        case BuffCI.Slime:
                            return new dmSlimeBuff(quest, spec, chara, owner, level, maxlevel);
                        case BuffCI.AttackUp:
                            return new dmAttackUpBuff(quest, spec, chara, owner, level, maxlevel);
                        case BuffCI.AdrenalineRush:
                            return new dmAdrenalineRushBuff(quest, spec, chara, owner, level, maxlevel);
                        case BuffCI.ExpandAttack:
                            // Unlike the other cases, this class takes four extra null arguments
                            // and the value 2.
                            return new dmExpandAttackData(quest, spec, chara, owner, level, maxlevel,null,null,null,null,2);
                        case BuffCI.EnemyCountUp:
                            return new dmEnemyCountUpBuff(quest, spec, chara, owner, level, maxlevel);
                        case BuffCI.TimeUp:
                            return new dmTimeUpBuff(quest, spec, chara, owner, level, maxlevel);
                        case BuffCI.AdversityUp:
                            return new dmAdversityUpBuff(quest, spec, chara, owner, level, maxlevel);
                        }
                    }
                }
            }
            // それ以外はバフかデバフ
            else {
                //特別なスキルの場合.
                switch (spec.id) {
                // Used only while buffMap is null, i.e. before SetupBuffMap has loaded the table.
                case "M0001_Slime_0_P":
                case "M0001_Slime_1_P":
                case "M0016_FireFox_0_P":
                case "M0016_FireFox_1_P":
                    return new dmSlimeBuff(quest, spec, chara, owner, level, maxlevel);
                case "D0002_rena_0_P":
                case "D0002_rena_1_P":
                    return new dmAttackUpBuff(quest, spec, chara, owner, level, maxlevel);
                case "D0001_Gouri_0_P":
                case "D0001_Gouri_1_P":
                    return new dmAdrenalineRushBuff(quest, spec, chara, owner, level, maxlevel);
                case "D0018_Enga_0_A1":
                    return new dmExpandAttackData(quest, spec, chara, owner, level, maxlevel,null,null,null,null,2);
                case "M0013_Doragonewt_0_P":
                case "M0013_Doragonewt_1_P":
                case "D0015_Mar_0_P":
                case "D0015_Mar_1_P":
                    return new dmEnemyCountUpBuff(quest, spec, chara, owner, level, maxlevel);
                case "D0007_Keene_0_P":
                case "D0007_Keene_1_P":
                    return new dmTimeUpBuff(quest, spec, chara, owner, level, maxlevel);
                case "D0025_Kero_0_P":
                case "D0025_Kero_1_P":
                    return new dmAdversityUpBuff(quest, spec, chara, owner, level, maxlevel);
                }
            }

            //一般的なバフ.
            switch (spec.type)
			{
            // Every number in spec.multiple is looked up and built with the same character, owner
            // and levels; unknown numbers are skipped. A child that is itself a multiple type
            // recurses again.
            case dmBuffData.Type.BuffMultiple:
            case dmBuffData.Type.DebuffMultiple:
                {   //複合条件.
                    dmMultipleBuff mbuff = new dmMultipleBuff(quest, spec, chara, owner, level, maxlevel);
                    //バフの種類
                    if (spec.multiple != null) {
                        var dbs = dmBuffDataSet.Get();
                        foreach (var buffno in spec.multiple) {
                            var multiple_data = dbs.Find(buffno);
                            //子
                            if (multiple_data != null) {
                                mbuff.Add(MakeBuff(quest, multiple_data, chara, owner, level, maxlevel));
                            }
                        }
                    }
                    return mbuff;
                    }
            case dmBuffData.Type.BuffSpecial:
            case dmBuffData.Type.DebuffSpecial:
                {

                }
                // Special types have no class of their own and end up as the plain dmBuff below.
                break;
			}

			return new dmBuff(quest, spec, chara, owner, level, maxlevel);
		}

		//---------------------------------------------------------------
		/// <summary>
		/// アクション効果を作用させる.
		/// </summary>
		public static dmBuff.HitData AffectAction(dmQuest quest, dmQuestChara chara, dmQuestChara target, dmAbilityData ability)
		{
			//攻撃を受けた相手のバフで防御値を設定する.
			var affected = target.buffs.AffectDefender(quest, chara, target, ability);
			// A null attacker leaves only the defender's buffs in the result; otherwise both
			// HitData values are added together.
			if (chara != null)
			{
				affected += chara.buffs.AffectAttacker(quest, chara, target, ability);
			}
			return affected;
		}
		//---------------------------------------------------------------
		/// <summary>
		/// 攻撃を作用させる.
		/// </summary>
		public dmBuff.HitData AffectAttacker(dmQuest quest, dmQuestChara chara, dmQuestChara target, dmAbilityData ability)
		{
			dmBuff.HitData data;
			dmBuff.HitData.Initialize(out data);

			// Each attacker buff changes data for the target's division and tags; the atk, heal
			// and fixed buff ratios are then reported as max trigger values.
			foreach (var buff in chara.buffs)
			{
				buff.AffectAttacker(ref data, ability, target.spec.division, target.spec.tags);
			}
            //攻撃側
		    if (chara != null)
		    {//上限数値
		        quest.ChangeMaxTriggerCond(	dmTrigger.BuffMaxAddAtk,
		                                          chara.side, chara.baseElementNo, chara.spec.tags, chara.objectNo,
		                                          target.baseElementNo, target.spec.tags, data.atkRatio);
		        quest.ChangeMaxTriggerCond(	dmTrigger.BuffMaxAddHeal,
		                                          chara.side, chara.baseElementNo, chara.spec.tags, chara.objectNo,
		                                          target.baseElementNo, target.spec.tags, data.healRatio);
		        quest.ChangeMaxTriggerCond(	dmTrigger.BuffMaxAddBuffRatio,
		                                          chara.side, chara.baseElementNo, chara.spec.tags, chara.objectNo,
		                                          target.baseElementNo, target.spec.tags, data.buffratioFixed);
		    }

			return data;
		}
		//---------------------------------------------------------------
		/// <summary>
		/// 防御を作用させる.
		/// </summary>
		public dmBuff.HitData AffectDefender(dmQuest quest, dmQuestChara chara, dmQuestChara target, dmAbilityData ability)
		{
			// The division comes from the ability unless an attacker is given, in which case the
			// attacker's division and tags are used.
			dmElementData.DivisionType div = ability.division;
			HashSet<string> tags = null;
			if (chara != null) {
				div = chara.spec.division;
				tags = chara.spec.tags;
			}

			dmBuff.HitData data;
			dmBuff.HitData.Initialize(out data);

			foreach (var buff in target.buffs)
			{
				buff.AffectDefender(ref data, ability, div, tags);
			}

            // With no attacker, element 0 and null tags go to the triggers.
            int myBaseEleNo = 0;
            HashSet<string> myTags = null;

            if (chara != null) {
                myBaseEleNo = chara.baseElementNo;
                myTags = chara.spec.tags;
            }
            // The defender's atkRatio is reported under the BuffMaxAddDef trigger.
            quest.ChangeMaxTriggerCond(
                dmTrigger.BuffMaxAddDef,
                target.side, target.baseElementNo, target.spec.tags, target.objectNo,
                myBaseEleNo, myTags, data.atkRatio);
            quest.ChangeMaxTriggerCond(
                dmTrigger.BuffMaxDelBuffRatio,
                target.side, target.baseElementNo, target.spec.tags, target.objectNo,
                myBaseEleNo, myTags, data.buffratioFixed);

            return data;
		}

		//--------------------------------------------------------------------
		/// <summary>
		/// 持続タイプを作用させる.
		/// </summary>
		public dmBuff.AtkData AffectAttackConstancy(dmQuest quest, dmQuestChara chara)
		{
			dmBuff.AtkData data;
			dmBuff.AtkData.Initialize(out data);

			// Goes through the same list by way of the enumerator below.
			foreach (var buff in this)
			{
				buff.AffectAttackConstancy(ref data);
			}
			// The same speedRatio is reported under both the action-speed and the attack-speed
			// triggers.
			quest.ChangeMaxTriggerCond(
				dmTrigger.BuffMaxAddActSpeed,
				chara.side, chara.baseElementNo, chara.spec.tags, chara.objectNo,	
				0, null, data.speedRatio);

			quest.ChangeMaxTriggerCond(
				dmTrigger.BuffMaxAddAtkSpeed,
				chara.side, chara.baseElementNo, chara.spec.tags, chara.objectNo,	
				0, null, data.speedRatio);

			return data;
		}
		//--------------------------------------------------------------------
        /// <summary>
        /// 移動を作用させる.
        /// </summary>
		public dmBuff.MoveData AffectMove(dmQuest quest, dmQuestChara chara)
		{
			// Both sets start empty so that each buff can add to them through the ref argument.
			var data = new dmBuff.MoveData();
			data.addattrs = new HashSet<dmMoveAttr.Tag>();
			data.delattrs = new HashSet<dmMoveAttr.Tag>();

			foreach (var buff in this)
			{
				buff.AffectMove(ref data);
			}
			//速さ
			quest.ChangeMaxTriggerCond(
				dmTrigger.BuffMaxAddMoveSpeed,
				chara.side, chara.baseElementNo, chara.spec.tags, chara.objectNo,	
				0, null, data.speedRatio);
			// Move speedRatio is also reported under the action-speed trigger, the same trigger
			// AffectAttackConstancy reports to.
			quest.ChangeMaxTriggerCond(
				dmTrigger.BuffMaxAddActSpeed,
				chara.side, chara.baseElementNo, chara.spec.tags, chara.objectNo,	
				0, null, data.speedRatio);
			return data;
		}

		//---------------------------------------------------------------
		/// <summary>
		/// 攻撃ターン経過.
		/// </summary>
		public void SetAttackCountUp()
		{
			// Only buffs that act on attacks move their count on; SetDefenceCountUp and
			// SetMoveCountUp follow the same pattern for their own kinds.
			foreach (var buff in buffs_)
			{
				if (buff.isAffectAttacker())
					buff.SetCountUp();
			}
		}

		//---------------------------------------------------------------
		/// <summary>
		/// 防御ターン経過.
		/// </summary>
		public void SetDefenceCountUp()
		{
			foreach (var buff in buffs_)
			{
				if (buff.isAffectDefender())
					buff.SetCountUp();
			}
		}
		//---------------------------------------------------------------
		/// <summary>
		/// 移動ターン経過.
		/// </summary>
		public void SetMoveCountUp()
		{
			foreach (var buff in buffs_)
			{
				if (buff.isAffectMove())
					buff.SetCountUp();
			}
		}
		//---------------------------------------------------------------
		/// <summary>
		/// ターン経過.
		/// </summary>
		public void SetCountUp(dmBuffData.Type type)
		{
			foreach (var buff in buffs_)
			{
				// The type must match exactly; no buff/debuff pairing is applied.
				if (buff.spec.type == type)
					buff.SetCountUp();
			}
		}
		//---------------------------------------------------------------
		/// <summary>
		/// 条件を満たしているなら効果を発揮し続ける.
		/// </summary>
		public void ExecContinue(dmQuest quest, dmQuestChara chara)
		{
			foreach (var buff in buffs_)
			{
				// Every buff in the list is called, including finished ones not yet removed by
				// Update.
				buff.ExecContinue(quest, chara);
			}
		}

		//---------------------------------------------------------------
		/// <summary>
		/// イテレータ.
		/// </summary>
		public IEnumerator<dmBuff> GetEnumerator()
		{
			// Gives the live list enumerator, so adding or removing buffs during a foreach throws
			// InvalidOperationException.
			return buffs_.GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return buffs_.GetEnumerator();
		}

		//---------------------------------------------------------------
		/// <summary>
		/// 文字列化.
		/// </summary>
		public override string ToString()
		{
			// One indented line per buff, then the dirty flag.
			StringBuilder str = new StringBuilder();
			str.Append("buffs:\n");
			foreach (var buff in buffs_)
			{
				str.Append("  ");
				str.Append(buff.ToString());
				str.Append("\n");
			}
			str.Append("darty:");
			str.Append(darty_);
			str.Append("\n");
			return str.ToString();
		}

		/// <summary>
		/// プレファブの名称を取得.
		/// </summary>
		private string PrefabName(dmBuffData.Type type)
		{
			// Only Poison and Flame have names; any other type returns null.
			switch (type)
			{
            case dmBuffData.Type.Poison:
                return "Debuff_poison";
            case dmBuffData.Type.Flame:
                return "Debuff_fire";
			}
			return null;
		}
		/// <summary>
		/// Starts true, so the first Update runs UpdateValue on every buff.
		/// </summary>
		bool darty_ = true;

		//---------------------------------------------------------------
		/// <summary>
		/// HUD表示要素数.
		/// </summary>
        public int HudDisplayCount
        {
            get {
                // Counts entries in the list whose spec is marked for the HUD, finished ones
                // included.
                int count = 0;
                foreach(var buff in this.buffs_) {
                    if (buff.spec.isHudDisplay) {
                        count++;
                    }
                }
                return count;
            }
        }
		//---------------------------------------------------------------
		/// <summary>
		/// HUD表示要素の取得
		/// </summary>
        public dmBuff HudDisplayBuff(int index)
        {
            // index counts HUD buffs only; e.g. for [A hud, B not, C hud], index 1 returns C and
            // index 2 returns null.
            int count = 0;
            foreach (var buff in this.buffs_) {
                if (buff.spec.isHudDisplay) {
                    if (count == index) {
                        return buff;
                    }
                    count++;
                }
            }
            return null;
        }


        //----------------------------
        /// <summary>
        /// 出現しているデバフの数
        /// </summary>
        public int CurrDebuffCount {
            get {
                // Counts debuff entries still in the list, unlike TotalDebuffCount, which keeps
                // every debuff ever added.
                int count =0;
                foreach (var b in buffs_)
                {
                    //出現しているもののみ
                    if (b.spec.debuff) {
                        ++count;
                    }
                }
                return count;
            }
        }
    }
}
