/*
 * Runs one unit inside a quest, whether monster, daemon, enemy, circle, gate, gimmick or obstacle,
 * as a Unity component. It covers creation from a dmCharacter and a prefab, a per-frame state
 * machine, movement and routing over the chip grid of a floor, target scouting, attack and
 * active-skill coroutines, passive skills, damage and healing, knockback and realtime evolution.
 * Update first pauses while the quest is suspended, then steps State; in Run it branches again on
 * the quest state, so DoReady and DoRun drive the per-type AI. A shared action counter, raised by
 * attack, knockback, transporter and active-skill work, stops AI decisions while any of them runs.
 * The floor's cell chains, stored through charamap_ or charamapLarge_, tie the unit to the cells
 * it covers.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace Quest
{
	/*
	 * 全キャラ共通のクエスト内キャラクター（モンスター、デーモン、エネミー等）
	 */ 
	public class dmQuestChara : MonoBehaviour
	{
		/// <summary>
		/// Lifecycle stepped by Update. Start sets Init and ExecInit moves to InitWait at once, so
		/// InitWork is started only once. InitWork moves to Run. Death passes through Dead (one
		/// frame), DeadWait (while DeadWork plays) and Remove (one frame). Finish is terminal and
		/// Update does nothing in it.
		/// </summary>
		public enum State
		{
			Init, 
			InitWait, 
			Run, 
			Dead,
			DeadWait,
			Remove,
			Finish
		}

		/// <summary>
		/// The values are written to the Animator's integer parameter "state", so their numeric
		/// order (Idle 0, Walk 1, Attack 2, Dead 3, Init 4) must match the animator controllers.
		/// Init is also the starting value, so the first SetAnimState(Idle) is not skipped as a
		/// no-op.
		/// </summary>
		public enum AnimState
		{
			Idle,
			Walk,
			Attack,
			Dead,
			Init,
		}

		/// <summary>
		/// Kind of effect returned by targetIsFriend. IsTarget uses it to choose the side rule:
		/// Damage and Debuff pick the other side, Heal and Buff pick the same side.
		/// </summary>
		public enum AttackType
		{
			Damage,
			Heal,
			Buff,
			Debuff,
		}

		/// <summary>
		/// Called by RunKnockback after the unit lands, with the push direction and the number of
		/// cells actually travelled. That count can be smaller than the one requested.
		/// </summary>
		public delegate void KnockbackCall(dmQuestChara chara, dmChipPos vec, int distance);

		/// <summary>
		/// Indexed by (int)intelligent in GimmickThroughCost. Only intelligence values 0 to 2 have
		/// an entry here.
		/// </summary>
		private static readonly int[] GIMMICK_THROUGH_COST = { 4, 2, 1 };

		/// <summary>
		/// Side numbers returned by GetSide. Obstacles and unknown types get side 0, which matches
		/// neither constant.
		/// </summary>
		public const int FRIEND_SIDE = 1;
		public const int ENEMY_SIDE = 2;


		/// <summary>
		/// Set by Pause and cleared by Resume. Both return early when the flag already matches, so
		/// the animator and playables are touched only on a real transition.
		/// </summary>
		private bool pause = false;
		/// <summary>
		/// Filled by SetupPassiveSkill as a copy of the character's skills plus any event bonus
		/// skills, so additions never change the dmCharacter's own list.
		/// </summary>
		private List<dmPassiveSkillData> passiveSkills_ = new List<dmPassiveSkillData>();

		// 攻撃データ
		private dmAttackData attackData_;
		// 攻撃中断フラグ
		private bool attackDisable_ = false;
		// 攻撃再生コルーチン
		private Coroutine attackCoroutine = null;
		// 攻撃毎の待ち時間
		private float attackingWaitTime_ = 0;
		// 攻撃中止可否フラグ
		private int attackingWaitFlag_ = 0;
		// 攻撃中断可能になる時間
		private float attackingWaitResumeTime_ = 0;

		// その間に完了できないと、攻撃を切り替える
		private float ATTACK_WAIT_ENDURE_TIME = 1.0f;
		/// <summary>
		/// Zero means no give-up timer is running. ExecAttack sets it to quest.lap +
		/// ATTACK_WAIT_ENDURE_TIME when no attack position can be reached, and excludes the target
		/// once lap passes it. For example, at lap 12.0 the deadline is 13.0. SetAttackTarget
		/// resets it to zero.
		/// </summary>
		private float lastAttackWaitTime_ = 0;
		// 最後にダメージを受けた時間
		private float lastDamageTime_ = 0;

		/// <summary>
		/// Seconds in two roles. It is the playable time at which the evolved model is created, and
		/// it is the minimum wall time, in quest.lap, that RunRealTimeEvolve lasts in both the
		/// visible and the hidden path.
		/// </summary>
		private const float REALTIME_EVOLVE_TIME = 2.5f;
		/// <summary>
		/// Non-null while RunRealTimeEvolve runs. ExecRealTimeEvolve returns true for that whole
		/// time, which blocks all AI.
		/// </summary>
		private Coroutine realtimeEvolveRoutine;
		private PlayableDirector realtimeEvolvePlayable;
		/// <summary>
		/// Cached by ExecUpdateRearGuard and ExecMoveRearGuard and read by CanMoveRearGuard. It can
		/// be stale between refreshes.
		/// </summary>
		private dmQuestChara rearman = null;
		private MidFielderMove midfielder_move_;

		/// <summary>
		/// Chip positions at which a random wrong-route roll in SetMoveTarget has already
		/// succeeded. A cell in this set never rolls again, so a unit strays at most once per cell.
		/// </summary>
		private HashSet<dmChipPos> judgeMiss = new HashSet<dmChipPos>();

		/// <summary>
		/// Callbacks added through AddAwakeAbilityCharaEvent. RunAttackAction passes them to each
		/// AwakeAbility call of a normal attack.
		/// </summary>
		private List<AwakeAbilityCharaEvent> attackCharaEventList = new List<AwakeAbilityCharaEvent>();
		private List<AwakeAbilityEvent> attackAbilityEventList = new List<AwakeAbilityEvent>();
		/// <summary>
		/// Fired by RunAttackAction after the attack end time, on both the disabled-hit path and
		/// the normal path, just before FinishAttack(true).
		/// </summary>
		private List<AttackEvent> attackEndEventList = new List<AttackEvent>();
		/// <summary>
		/// Fired at the very start of RunAttackAction, before StartAttack resets the wait timer.
		/// </summary>
		private List<AttackEvent> attackStartEventList = new List<AttackEvent>();

		// 移動速度
		private const float AngleSpeed = 450f;			// 回転速度
		/// <summary>
		/// Null when no step is in progress. ExecWalk moves toward this cell and clears it on
		/// arrival. It is also cleared whenever a new attack target or move mode is set.
		/// </summary>
		private dmChipPos? moveTarget_ = null;		// 移動先
		// スタック脱出移動中
		private bool isMoveStackOut = false;

		// 移動目標
		private dmChipPos succRoute = dmChipPos.zero;	// 直近の成功ルート
		/// <summary>
		/// Offset from the cell where a random wrong step was chosen to that step. The next
		/// SetMoveTarget first tries a straight route along this offset, then CalcRoute resets it
		/// to null.
		/// </summary>
		private dmChipPos? missRoute = null;			// 直近の缺損ルート

		// 優先移動位置
		private dmChipPos? primaryTarget = null;		// マップ上の移動優先ポイント
		// 優先移動位置で向かうか
		private bool forcePrimaryTarget = false;
		
		/// <summary>
		/// Decides whether targetPos is further forward than basePos for one side. See
		/// IsFrontFriend and IsFrontEnemy.
		/// </summary>
		private delegate bool CallIsFront (dmChipPos basePos, dmChipPos targetPos);

		/// <summary>
		/// Optional destination filter installed by the rear-guard or mid-fielder AI. When it is
		/// set, SetMoveTarget leaves the unit idle rather than step onto a cell it rejects. ClearAi
		/// removes it.
		/// </summary>
		private CanMove canmove_call_;

		// 索敵フィルター
		private delegate bool ScoutEnemyFilter(dmQuestChara my, dmQuestChara target, int x, int y);
		/// <summary>
		/// Optional check on the cell a unit would attack from. ScoutEnemyWithAttackablePosition
		/// and HasAttackableRoute drop candidates it rejects.
		/// </summary>
		private ScoutEnemyFilter scoutenemy_filter_;

		// 攻撃目標
		private dmQuestChara attackTarget_ = null;
		/// <summary>
		/// Recorded by SetAttackTarget. When the locked target is a first-priority type or the
		/// floor's guide stone, CheckAttackableEnemyAtNowPosition ignores other candidates while
		/// checking the unit's current cell.
		/// </summary>
		private bool attackFirstTarget_ = false;
		private bool attackGuideStoneTarget_ = false;
		/// <summary>
		/// Zero means no target; ExecAttack then drops back to move mode. The object reference
		/// attackTarget_ is looked up again by this number every attack frame, so a removed target
		/// is noticed.
		/// </summary>
		private int attackTargetNo_ = 0;
		/// <summary>
		/// Object number that IsTarget refuses for this attacker. SetMoveMode sets it when giving
		/// up on a target, and SetAttackTarget clears it.
		/// </summary>
		private int exceptTargetNo_ = 0;

		// アクション中カウンター
		private int actionCounter_ = 0;

		// チップポジション
		private dmChipPos chipPos_ = new dmChipPos();
		/// <summary>
		/// Cell the unit is entering. ExecWalk and the knockback code update it, and UpdateChipPos
		/// copies it into chipPos_ and stamps chipEntryTime_.
		/// </summary>
		private dmChipPos nextPos_ = new dmChipPos();
		
		/// <summary>
		/// Multiplies the circle spawn countdown in ExecCircle. It is set to 1 + coef by
		/// SetPopFrequency from the move buff.
		/// </summary>
		private float popFrequency_ = 1f;
		

		// 移動属性
		private dmMoveAttr move_ = new dmMoveAttr();

		// アニメーションの状態
		private AnimState animstate_ = AnimState.Init;
		/// <summary>
		/// Added to a TargetOrder score so that a hated target sorts ahead of every normal
		/// distance-based score.
		/// </summary>
		private const float TargetLockOrder = -1000000; // 必ず狙う

		// バフ
		private dmBuffSet buffs_ = new dmBuffSet();

		// ノックバック
		private const float KNOCKBACK_TIME = 0.6f;
		/// <summary>
		/// Knockback now in progress. It is null when idle. SetKnockback(int) reuses its direction,
		/// so a knockback requested during another one keeps the same push direction.
		/// </summary>
		private KnockbackData knockbackData;
		private Coroutine knockbackCoroutine;
		/// <summary>
		/// Pending knockbacks. ExecKnockback runs them one at a time, only when no knockback
		/// coroutine is active.
		/// </summary>
		private Queue<KnockbackData> knockbackQueue = new Queue<KnockbackData>();

		// アクティブスキル
		private bool awakeActiveSkill_;
		/// <summary>
		/// Non-null while RunActiveSkill runs. It blocks AwakeActiveSkill and ExecActiveSkill from
		/// starting a second skill.
		/// </summary>
		private Coroutine activeSkillRoutine_;
		private PlayableDirector activeSkillWorldPlayable_;
		private PlayableDirector activeSkillPersonPlayable_;
		/// <summary>
		/// Nonzero from the moment a skill starts until it finishes or is cancelled.
		/// CancelActiveSkill and FinishActiveSkill use it to undo the action count and the quest
		/// suspension exactly once.
		/// </summary>
		private float runActiveSkillTime_;

		/// <summary>
		/// Exposed through the exceptTargets property. Nothing here reads it.
		/// </summary>
		private HashSet<int> exceptTargets_ = new HashSet<int>();
		/// <summary>
		/// Callbacks run by SetHP each time an immortal unit's HP would reach zero, just before HP
		/// is forced back to 1.
		/// </summary>
		private List<System.Action<dmQuestChara>> immortalCall = new List<System.Action<dmQuestChara>>();

		/*
		 * 
		 * 生成
		 * 
		 */ 
		public static dmQuestChara CreateObject(dmQuest quest, dmCharacter chara, string prefix, string bundle, string prefab, dmChipPos pos)
		{
			// Shorthand with identity rotation, angle 0 and no circle monster.
			return CreateObject(quest, chara, prefix, bundle, prefab, pos, Quaternion.identity, 0f, null);
		}

		/// <summary>
		/// Builds the unit: a host object from quest.QuestCharaPrefab at the cell's world position,
		/// with the bundle prefab as its child. Setup fills the state, then the optional circle,
		/// evolution and immortality setup runs. Any exception returns null, so callers must check
		/// the result. The rot argument is not used; facing comes from angle.
		/// </summary>
		public static dmQuestChara CreateObject(dmQuest quest, dmCharacter chara, string prefix, string bundle, string prefab, dmChipPos pos, Quaternion rot, float angle, dmCharacter popupMonster = null)
		{
			try
			{
				// Evolution applies at spawn only when the element can evolve and the quest has
				// already flagged its base element as evolved, for example because another copy
				// evolved earlier.
				var evolve = chara.CanRealtimeEvolve && quest.GetRealtimeEvolve(chara.baseElementNo);
				var obj = Instantiate<dmQuestChara>(quest.QuestCharaPrefab, quest.map.ChipPos2World(pos), Quaternion.identity);
				var child = Instantiate<GameObject>(dmBundleManager.Get().GetPrefab(prefix, bundle, prefab), obj.transform, false);
				obj.Setup(child, quest, chara, pos, angle);

				if (chara.elemtype == dmElementData.ElementType.Circle && popupMonster != null)
					obj.SetupCircle(popupMonster);

				// The evolved prefab is built from loaded bundles. If async loading is not done,
				// the unit spawns unevolved, and ExecRealTimeEvolve later starts
				// RunRealTimeEvolve, which waits for loading.
				if (evolve && quest.asyncLoadManager.isLoaded)
					obj.SetupRealTimeEvolve();

				// With the quest setting on, circles, daemons and gates are made immortal, so
				// SetHP keeps them at 1 HP at least.
				if (chara.elemtype == dmElementData.ElementType.Circle || chara.elemtype == dmElementData.ElementType.Daemon || chara.elemtype == dmElementData.ElementType.Gate)
				{
					if (quest.setting.immortalDaemonAndCircle)
						obj.SetupImmortal();
				}
				return obj;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Copies everything from the dmCharacter. attack and move are cloned because ExecBuff
		/// rewrites attackData_ and move_ in place, and the base values in chara must stay
		/// unchanged. This must run before SetupChild, which reads spec and angle_.
		/// </summary>
		private void Setup(GameObject child, dmQuest quest, dmCharacter chara, dmChipPos chipPos, float angle)
		{
			gameObject.name = chara.name;
			quest_ = quest;
			objectNo_ = quest.GetNewObjectNo(this);
			characterNo_ = chara.characterNo;
			chara_ = chara;
			floor_ = null;
			chipPos_ = chipPos;
			nextPos_ = chipPos;
			initPos_ = chipPos;
			hp_ = chara.maxHp;
			maxHp_ = chara.maxHp;
			angle_ = angle;
			targetAngle_ = angle;
			attackData_ = (dmAttackData)chara.attack.Clone();
			move_ = (dmMoveAttr)chara.elem.move.Clone();
			affect_ = chara.elem.affect;
			side_ = GetSide(chara.elem.type);
			skillGauge_ = 0;
			isRealtimeEvolve_ = false;
			chipEntryTime_ = quest.lap;
			nextPopupTime_ = 0;
			// Daemons get a repop deadline of the quest's stateLap plus summonLimit. Every other
			// type uses 0.
			nextRepopTime_ = (spec.type != dmElementData.ElementType.Daemon) ? 0 : quest.stateLap + spec.daemon.summonLimit;
			attackingWaitTime_ = 0;
			attackingWaitFlag_ = 0;
			lifeTime_ = 0;
			rotateTransform_ = transform;

			// Ensures a unit never starts at 0 HP, which DoRun would treat as dead on its first
			// frame.
			if (hp <= 0)
				hp_ = 1;

			SetupPassiveSkill();

			// Multi-chip units and gates need the per-cell map, because one unit is linked into
			// several floor cells. Gates are sized 3 by 1 to match the up and down cells that
			// ChipSizeList adds for them.
			if (chara.elem.chipMax > 1)
				charamapLarge_ = new LargeCharaMap(chara.elem.chipSize);
			else if (chara.elemtype == dmElementData.ElementType.Gate)
				charamapLarge_ = new LargeCharaMap(new dmChipPos(3, 0, 1));

			SetupChild(child);
		}

		/// <summary>
		/// While any action runs, the change is only recorded, so a playing cutscene is not swapped
		/// out mid-attack. FinishAction applies it when the counter returns to zero.
		/// </summary>
		public void SetupAttackCutscene(string cutsceneName)
		{
			attackCutsceneName_ = cutsceneName;
			if (actionCounter_ == 0)
				ChangeAttackCutscene();
			else
				attackCutsceneNameChange_ = true;
		}

		/// <summary>
		/// Looks up a child director by the configured name. If that is missing or unset, it falls
		/// back to the director on the model's root, and attackCutscene_ may stay null.
		/// </summary>
		private void ChangeAttackCutscene()
		{
			attackCutscene_ = null;
			if (attackCutsceneName_ != null)
			{
				var cutscene = child.transform.Find(attackCutsceneName_);
				if (cutscene != null)
					attackCutscene_ = cutscene.GetComponent<PlayableDirector>();
			}

			if (attackCutscene_ == null)
				attackCutscene_ = child.GetComponent<PlayableDirector>();

			attackCutsceneNameChange_ = false;
		}

		/// <summary>
		/// Installs a new model object, destroying any previous one. It reapplies visibility,
		/// offset, rotation, cutscene and animator data, so SetupRealTimeEvolve can call it again
		/// for the evolved model.
		/// </summary>
		private void SetupChild(GameObject child)
		{
			if (child_ != null)
				Destroy(child_);

			child_ = child;
			SetVisible(visible, true);

			// A square multi-chip unit's cell is its corner, so the model is shifted to the centre
			// of the footprint. For 2 by 2 that is (0.5, 0, -0.5). The child is then rotated
			// instead of the root so the model turns about that centre.
			if (child && spec.chipMax > 1 && spec.chipSize.x == spec.chipSize.z)
			{
				child.transform.localPosition = new Vector3((spec.chipSize.x - 1) * 0.5f, 0f, (spec.chipSize.z - 1) * -0.5f);
				rotateTransform_ = child.transform;
			}

			// Reapplies the stored facing to the new rotate transform.
			TurnToSub(angle_);

			var modelTransform = child.transform.Find("model");
			model_ = modelTransform != null ? modelTransform.gameObject : null;
			hasAttackAfter_ = false;

			ChangeAttackCutscene();
			SetAnimState(AnimState.Idle);

			if (model_ != null)
			{
				// カメラ外で描画が消えないように範囲を広げる
				foreach (var renderer in model.GetComponentsInChildren<SkinnedMeshRenderer>())
				{
					// Each skinned renderer's bounds grow by 2, 40 and 2 units, so culling does
					// not hide the model when its real bounds leave the camera.
					var bounds = renderer.localBounds;
					bounds.Expand(new Vector3(2f, 40f, 2f));
					renderer.localBounds = bounds;
				}

				var animator = model.GetComponent<Animator>();
				if (animator != null)
				{
					// hasAttackAfter_ records whether the controller has an "attackafter"
					// parameter. FinishAttack sets that trigger only when it exists.
					foreach (var param in animator.parameters)
					{
						if (param == null)
							continue;

						if (param.name == "attackafter")
							hasAttackAfter_ = true;
					}
				}

				// A multi-chip circle's model is scaled on x and z by its smaller side. For a 2 by
				// 3 circle the scale is 2.
				if (spec.type == dmElementData.ElementType.Circle && spec.chipMax > 1)
				{
					int scale = spec.chipSize.x < spec.chipSize.z ? spec.chipSize.x : spec.chipSize.z;
					model_.transform.localScale = new Vector3(scale, 1f, scale);
				}
			}
		}

		private void OnDestroy()
		{
		}

		/// <summary>
		/// Releases everything the unit holds in the world: evolution and skill effects, the
		/// quest's object-number entry, the HUD, buffs, floor registration, a running attack, the
		/// active skill and knockback. ExecDead calls it before the death animation, and
		/// ClearObject calls it again on removal.
		/// </summary>
		private void Clear()
		{
			if (realtimeEvolvePlayable != null)
			{
				realtimeEvolvePlayable.Stop();
				realtimeEvolvePlayable = null;
			}

			if (realtimeEvolveRoutine != null)
			{
				StopCoroutine(realtimeEvolveRoutine);
				realtimeEvolveRoutine = null;
			}

			if (realtimeEffect_ != null)
			{
				quest.RemoveDaemonEffectForRealtimeEvolve(realtimeEffect_);
				realtimeEffect_ = null;
			}

			if (activeskillEffect_ != null)
			{
				quest.RemoveDaemonEffectForActiveSkill(activeskillEffect_);
				activeskillEffect_ = null;
			}

			// After this the quest no longer resolves this object number, so other units targeting
			// it fall back to move mode in ExecAttack.
			quest.removeByObjNo(objectNo);

			if (hud != null)
			{
				DestroyImmediate(hud.gameObject);
				hud = null;
			}

			buffs.Clear(this);

			// Unlinks the unit from every cell chain and from the floor's list. floor_ then
			// becomes null, and later code that tests floor treats the unit as off-map.
			if (floor != null)
			{
				floor.UnregistCharamap(this);
				floor.charas.Remove(this);
				floor_ = null;
			}

			if (attackCutscene_ != null && attackCutscenePlaying_)
			{
				attackCutscene_.Stop();
				attackCutscenePlaying_ = false;
				attackingWaitResumeTime_ = 0;
			}

			// The coroutine is stopped without calling FinishAttack, so the action counter is not
			// lowered here. Clear is used on a unit that is being torn down.
			if (attackCoroutine != null)
				StopCoroutine(attackCoroutine);

			attackCoroutine = null;
			attackCutscenePlaying_ = false;
			attackingWaitResumeTime_ = 0;
			attackingWaitFlag_ = 0;

			CancelActiveSkill();
			CancelKnockback();
		}

		/// <summary>
		/// Final teardown. The state goes to Finish first so Update ignores the unit during
		/// cleanup. The gate reference on the map is dropped only if it points at this unit. The
		/// GameObject is destroyed only if it is still active.
		/// </summary>
		public void ClearObject()
		{
			dmDebug.Log("ClearObject:" + objectNo.ToString() + ":" + charaName);
			SetState(State.Finish);

			if (spec.type == dmElementData.ElementType.Gate && quest.map.gate != null && quest.map.gate.objectNo == objectNo)
				quest.map.gate = null;

			Clear();

			if (gameObject && gameObject.activeSelf)
			{
				dmDebug.Log("DestroyObject:" + objectNo.ToString() + ":" + charaName);
				visible = false;
				Destroy(gameObject);
			}
		}

		public void SetBuffDarty()
		{
			buffs_.SetDarty();
		}

		/// <summary>
		/// Turns toward a cell of the target from which an attack is possible. Square multi-chip
		/// units test all four angles against each target cell using the corner from GetAttackPos,
		/// and face the neighbouring cell in the first working direction. Other units face the
		/// first attackable target cell itself. It returns false when no cell qualifies or the turn
		/// is not finished.
		/// </summary>
		public bool TurnTo(dmQuestChara target)
		{
			bool found = false;
			Vector3 pos = Vector3.zero;

			if (floor == null)
				return false;

			if (spec.chipMax > 1 && spec.chipSize.isSquare)
			{
				target.ChipSizeList((x, y, z) =>
				{
					if (found)
						return;

					var tpos = new dmChipPos(x, y, z);
					foreach (float d in dmFloor.ANGLES)
					{
						if (floor.CanAttack(GetAttackPos(d), d, attackData.abilities, tpos))
						{
							pos = quest.map.ChipPos2World(dmChipPos.Step(chipPos, d, 1));
							found = true;
							break;
						}
					}
				});
				// found is checked first, so TurnTo(Vector3) is not called with the default zero
				// position when nothing matched.
				return found && TurnTo(pos);
			}

			target.ChipSizeList((x, y, z) =>
			{
				if (found)
					return;

				var tpos = new dmChipPos(x, y, z);
				if (floor.CanAttack(this, attackData, tpos))
				{
					pos = quest.map.ChipPos2World(tpos);
					found = true;
				}
			});

			if (!found)
				return false;

			return TurnTo(pos);
		}

		/// <summary>
		/// Snaps the direction to the nearest of 0, 90, 180 and -90 degrees and stores it as
		/// targetAngle_. It returns true only when the current angle is already within 13.5
		/// degrees; then it turns at once. Otherwise ExecWalk turns gradually over later frames.
		/// For example, a yaw of 100 becomes 90. Fixed units and a zero offset count as already
		/// facing.
		/// </summary>
		public bool TurnTo(Vector3 destinationPosition)
		{
			// Fixed units never rotate, so callers must treat them as facing anything.
			if (move.isFixed)
				return true;

			var dir = destinationPosition - transform.position;
			if (dir.sqrMagnitude == 0)
				return true;

			targetAngle_ = Quaternion.LookRotation(dir).eulerAngles.y;
			while (targetAngle_ < 0) targetAngle_ += 360;
			while (targetAngle_ > 360) targetAngle_ -= 360;

			// 4方向に丸める
			if (targetAngle_ <= 45 || targetAngle_ > 315)
				targetAngle_ = 0;
			else if (targetAngle_ <= 135)
				targetAngle_ = 90;
			else if (targetAngle_ <= 225)
				targetAngle_ = 180;
			else
				targetAngle_ = -90;

			// 13.5 degrees is the tolerance for completing a turn in one snap.
			if (Mathf.Abs(targetAngle_ - angle) <= 13.5f)
			{
				TurnToSub(targetAngle_);
				return true;
			}
			return false;
		}

		public bool isPause { get { return pause; } }

		/// <summary>
		/// Freezes the animator and every playable this unit owns. Update calls it each frame while
		/// the quest is suspended for another unit, so a second call is skipped.
		/// </summary>
		public void Pause()
		{
			if (pause)
				return;

			if (model != null)
			{
				var animator = model.GetComponent<Animator>();
				if (animator != null)
				{
					animator.speed = 0;
					animator.enabled = false;
				}
			}

			if (realtimeEvolvePlayable)
				realtimeEvolvePlayable.Pause();

			if (attackCutscene_ != null)
				attackCutscene_.Pause();

			if (activeSkillWorldPlayable_ != null)
				activeSkillWorldPlayable_.Pause();

			if (activeSkillPersonPlayable_ != null)
				activeSkillPersonPlayable_.Pause();

			pause = true;
		}

		/// <summary>
		/// Undoes Pause. Update calls it every unsuspended frame, so the early return keeps it
		/// cheap.
		/// </summary>
		public void Resume()
		{
			if (!pause)
				return;

			if (model != null)
			{
				var animator = model.GetComponent<Animator>();
				if (animator != null)
				{
					animator.speed = 1;
					animator.enabled = true;
				}
			}

			if (realtimeEvolvePlayable != null)
				realtimeEvolvePlayable.Resume();

			if (attackCutscene_ != null)
				attackCutscene_.Resume();

			if (activeSkillWorldPlayable_ != null)
				activeSkillWorldPlayable_.Resume();

			if (activeSkillPersonPlayable_ != null)
				activeSkillPersonPlayable_.Resume();

			pause = false;
		}

		/// <summary>
		/// Writes the animator only on a change, so calling it every frame with the same state does
		/// not restart the transition.
		/// </summary>
		public void SetAnimState(AnimState state)
		{
			if (animstate_ == state)
				return;

			animstate_ = state;
			if (model != null)
			{
				var animator = model.GetComponent<Animator>();
				if (animator != null)
					animator.SetInteger("state", (int)state);
			}
		}

		/// <summary>
		/// Forces Idle and restarts the animator's current state from time 0 on layer 0. This
		/// clears a half-played motion when the quest continues.
		/// </summary>
		public void ResetAnimState()
		{
			animstate_ = AnimState.Idle;
			if (model != null)
			{
				var animator = model.GetComponent<Animator>();
				if (animator != null)
				{
					var info = animator.GetCurrentAnimatorStateInfo(0);
					animator.SetInteger("state", (int)AnimState.Idle);
					animator.Play(info.fullPathHash, 0, 0f);
				}
			}
		}

		/// <summary>
		/// A positive value raises max and current HP equally. A negative value lowers only max HP
		/// and clamps current HP; it is limited so max never drops below 1. For example, with maxHp
		/// 100 and value -150, the value becomes -99, max becomes 1 and HP becomes 1. It returns
		/// the delta that was applied.
		/// </summary>
		public int AddMaxHP(int value)
		{
			if (value > 0)
			{
				hp_ += value;
				maxHp_ += value;
				onHpChangeEvent.Invoke(this);
			}
			else
			{
				if (-value >= maxHp)
					value = 1 - maxHp;

				maxHp_ += value;
				if (maxHp < hp)
				{
					hp_ = maxHp;
					onHpChangeEvent.Invoke(this);
				}
			}
			return value;
		}

		public dmQuestChara AddHP(int value)
		{
			return SetHP(hp + value);
		}

		/// <summary>
		/// Clamps to 0 through maxHp. An immortal unit that would reach zero runs its callbacks and
		/// keeps 1 HP. The HpRatio trigger receives the floored percentage; for example 37 of 120
		/// gives 30.
		/// </summary>
		public dmQuestChara SetHP(int value)
		{
			if (value < 0)
				value = 0;

			if (value > maxHp)
				value = maxHp;

			if (value == 0 && immortal)
			{
				foreach (var call in immortalCall)
					call(this);
				value = 1;
			}

			hp_ = value;
			quest.ChangeSetTriggerCond(dmTrigger.HpRatio, 0, 0, null, objectNo, 0, null, Mathf.FloorToInt(hp * 100f / maxHp));
			onHpChangeEvent.Invoke(this);
			return this;
		}

		/// <summary>
		/// Hides every renderer until InitWork sets visible, so the unit does not show before its
		/// birth effect.
		/// </summary>
		private void Start()
		{
			SetState(State.Init);

			if (child != null)
			{
				foreach (var r in child.GetComponents<Renderer>())
					r.enabled = false;
				foreach (var r in child.GetComponentsInChildren<Renderer>())
					r.enabled = false;
			}
		}

		/// <summary>
		/// Units without a character are skipped. While the quest is suspended, only the unit whose
		/// number is the quest's timeleaper keeps running; every other unit pauses and skips its
		/// state step.
		/// </summary>
		private void Update()
		{
			if (chara == null)
				return;

			if (quest.suspended && quest.timeleaper != objectNo)
			{
				Pause();
				return;
			}

			Resume();

			switch (state)
			{
				case State.Init:		ExecInit();		break;
				case State.InitWait:	ExecInitWait();	break;
				case State.Run:			ExecRun();		break;
				case State.Dead:		ExecDead();		break;
				case State.DeadWait:	ExecDeadWait();	break;
				case State.Remove:		ExecRemove();	break;
				case State.Finish:						break;
			}
		}

		/*
		 * 
		 * AI
		 * 
		 */ 
		private void ExecInit()
		{
		    // InitWait is entered before the coroutine starts, so Update's next frame does not run
		    // ExecInit again.
		    SetState(State.InitWait);
		    StartCoroutine(InitWork());
        }

		/// <summary>
		/// Spawn sequence over frames: birth effect and sound, floor registration, triggers, HUD,
		/// summon passives, timers, voice, then Run, AI setup and finally visibility.
		/// </summary>
		private IEnumerator InitWork()
		{
			GameObject effect = quest.MakeBirthEffect(this);
			quest.se.PlaySummon(spec.type);
			// The 0.2 second wait happens only when a birth effect was made, so that the unit
			// appears under it.
			if (effect != null) yield return new WaitForSeconds(0.2f);

            RegistFloor();

            // A new obstacle changes which cells are passable, so the floor's route-missing data
            // is marked stale.
            if (floor != null && spec.type == dmElementData.ElementType.Obstacle)
                floor.SetDartyRouteMissingMap();

            quest.ChangeSetTriggerCond(dmTrigger.HpRatio, 0, 0, null, objectNo, 0, null, 100);
			quest.ChangeAddTriggerCond(dmTrigger.LiveCount, side, baseElementNo, spec.tags, 0, 0, null, 1);
			// Waits one frame before the HUD is made, after the trigger updates.
			yield return null;

			hud = quest.MakeHud(this);	// HPゲージが走る演出の為、登場演出前に出現させる

			// Summon-timed passive skills fire after the unit is on the floor and has a HUD, so
			// their abilities can find it.
			AwakePassiveSkillSummon();

			// Restarts the per-second skill gauge clock from now.
			lastSkillGaugeTime_ = quest.lap;

            nextRepopTime_ = (spec.type != dmElementData.ElementType.Daemon) ? 0 : quest_.stateLap + spec.daemon.summonLimit;

            attackingWaitFlag_ = 0;
			attackingWaitTime_ = 0;

			PlayVoice(dmVoiceData.Type.Summon);

			// Something may have changed the state during the waits, such as death. Only a unit
			// still in InitWait is promoted, so a dead unit is not revived.
			if (state_ == State.InitWait) SetState(State.Run);

			InitAi();

            visible = true;	// 非表示だったキャラを表示させる
        }

		/// <summary>
		/// Only the mid-fielder types need setup: InitMoveMidFielder installs their movement filter
		/// and per-frame update.
		/// </summary>
		private void InitAi()
		{
			switch(spec.ai)
			{
				case dmElementData.AI.MidFielder:
				case dmElementData.AI.MidFielderHeal:
					InitMoveMidFielder();
					break;
			}

		}

		/// <summary>
		/// Undoes InitAi and the rear-guard filter before the unit's AI type can change through
		/// evolution.
		/// </summary>
		private void ClearAi()
		{
			if (midfielder_move_ != null)
			{
				onUpdateEvent.RemoveListener(midfielder_move_.Update);
				midfielder_move_ = null;
			}
			canmove_call_ = null;
			scoutenemy_filter_ = null;
		}

		private void ExecInitWait()
		{
		}

		private float lifeTime_;
		public float lifeTime { get { return lifeTime_; } }
		/// <summary>
		/// Per-frame work depends on the quest phase. Only Ready, Go, Retired, Continue and Finish
		/// do anything besides Run.
		/// </summary>
		private void ExecRun()
		{
			switch (quest_.state)
			{
				case dmQuest.QuestState.Ready:		DoReady()	;	break;
				case dmQuest.QuestState.ReadyPause:	DoReadyPause();	break;
				case dmQuest.QuestState.Go:			DoGo();			break;
				case dmQuest.QuestState.Run:		DoRun();		break;
				case dmQuest.QuestState.Pause:		DoPause();		break;
				case dmQuest.QuestState.Retired:	DoRetired();	break;
				case dmQuest.QuestState.Failuer:	DoFailure();	break;
				case dmQuest.QuestState.Continue:	DoContinue();	break;
				case dmQuest.QuestState.Finish:		DoFinish();		break;
				case dmQuest.QuestState.Result:		DoResult();		break;
			}
		}

        /// <summary>
        /// Moves instantly to pos on whatever floor pos.y names. It first unlinks from the current
        /// floor's cell chains, so floor must be non-null on entry.
        /// </summary>
        public void SetWarp(dmChipPos pos)
        {
            floor.UnregistCharamap(this);

            chipPos_ = pos;
            nextPos_ = pos;
			transform.position = quest.map.ChipPos2World(pos);
			walkDistance = 0;

            RegistFloor();
        }


        /// <summary>
        /// Re-links the unit into the floor list that chipPos.y selects. Out-of-range floors leave
        /// floor_ null. The old floor's cell map is not touched here.
        /// </summary>
        void RegistFloor()
        {
            if (floor != null)
                floor.charas.Remove(this);

			floor_ = chipPos.y >= 0 && chipPos.y < quest.map.floors.Count ? quest.map.floors[chipPos.y] : null;
            if (floor != null)
                floor.RegistChara(this);
        }

        /// <summary>
        /// Commits the cell ExecWalk or a knockback moved into. chipEntryTime_ is stamped only when
        /// the cell actually changes.
        /// </summary>
        public void UpdateChipPos()
        {
            if (chipPos_ != nextPos_)
            {
                chipPos_ = nextPos_;
                chipEntryTime_ = quest.lap;
            }
        }

        /// <summary>
        /// Pre-battle frame: the same death, knockback, active-skill, buff and action checks as
        /// DoRun, but only monsters, circles, gates and obstacles act. onLastUpdateEvent fires on
        /// every exit path.
        /// </summary>
        private void DoReady()
        {
			onUpdateEvent.Invoke(this);

			if (hp <= 0)
            {
                SetState(State.Dead);
				onLastUpdateEvent.Invoke(this);
				return;
            }

			ExecKnockback();

			ExecActiveSkill();
            
			ExecBuff();
			
            // While an attack, knockback, transporter or active skill runs, movement and targeting
            // are skipped for the frame.
            if (isActionPlaying)
            {
				onLastUpdateEvent.Invoke(this);
				return;
			}

			if (ExecRealTimeEvolve())
			{
				onLastUpdateEvent.Invoke(this);
				return;
			}

			switch (spec.type)
            {
                case dmElementData.ElementType.Monster:	ExecReadyMove();	        break;
                case dmElementData.ElementType.Circle:	ExecReadyCircle();			break;
				case dmElementData.ElementType.Gate:    ExecGate();					break;
				case dmElementData.ElementType.Obstacle:ExecObstacle();				break;
            }

			onLastUpdateEvent.Invoke(this);
		}

		private void DoReadyPause()
		{
		}

		/// <summary>
		/// Resets the countdown so circles spawn on the first Run frame.
		/// </summary>
		private void DoGo()
		{
			nextPopupTime_ = 0;
		}

		/// <summary>
		/// Main battle frame. The order is: update listeners, apoptosis countdown, death check,
		/// attack-wait bookkeeping, lifetime, knockback, active skill, gauge, buffs, then per-type
		/// AI unless an action or evolution is in progress.
		/// </summary>
		private void DoRun()
		{
			onUpdateEvent.Invoke(this);

            // Apoptosis counts down in quest time and sets HP to zero once it goes negative. For
            // example, 0.5 reaches zero after about 0.5 seconds, and the death check below catches
            // it the same frame.
            if (apotosis_ > 0f)
            {
                apotosis_ -= quest.deltaTime;
                if (apotosis_ < 0f)
                    hp_ = 0;
            }

            if (hp <= 0)
			{
				SetState(State.Dead);
				onLastUpdateEvent.Invoke(this);
				return;
			}

            // 攻撃毎の遅延解除
            if (attackingWaitResumeTime_ != 0 && quest.questLap >= attackingWaitResumeTime_)
                attackingWaitResumeTime_ = 0;

            // The timer between attacks grows only while no SetNotCountAttackWait hold is active
            // and no post-attack resume time is pending. ExecAttack compares it with
            // attackData.period.
            if (attackingWaitFlag_ == 0 && attackingWaitResumeTime_ == 0)
                attackingWaitTime_ += quest.deltaTime;

            // Lifetime, knockback, gauge and buffs all run before the action check, so they still
            // progress during an attack animation.
            ExecLifeTime();

			ExecKnockback();

			ExecActiveSkill();

            ExecSkillGauge();

            ExecBuff();

            if (isActionPlaying)
            {
				onLastUpdateEvent.Invoke(this);
				return;
			}

			if (ExecRealTimeEvolve())
			{
				onLastUpdateEvent.Invoke(this);
				return;
			}

			switch (spec.type)
            {
                case dmElementData.ElementType.Daemon:
                case dmElementData.ElementType.Monster:
                    if (actmove_ == ActMode.Attack)
                        ExecAttack();
                    else
                        ExecMove();
                    break;

                // Enemies may flag their active skill before the usual attack or move step.
                case dmElementData.ElementType.Enemy:
					ExecEnemy();
					if (actmove_ == ActMode.Attack)
						ExecAttack();
					else
						ExecMove();
					break;

				case dmElementData.ElementType.Circle:
					ExecCircle();
                    break;

				case dmElementData.ElementType.Gate:
					ExecGate();
					break;

				case dmElementData.ElementType.Gimmick:
					ExecGimmick();
					break;

                case dmElementData.ElementType.Obstacle:
                    ExecObstacle();
                    break;
            }

			onLastUpdateEvent.Invoke(this);
		}

		private void DoPause()
		{
		}

        /// <summary>
        /// Friendly units play their down motion when the player retires.
        /// </summary>
        private void DoRetired()
        {
            CancelAttack();

            if (side == FRIEND_SIDE)
                SetAnimState(AnimState.Dead);
        }

        private void DoFailure()
		{
		}

		/// <summary>
		/// Continue phase for every unit: stop attacks and knockback and reset to idle movement.
		/// ExecContinue does the per-unit restore.
		/// </summary>
		private void DoContinue()
		{
            CancelAttack();
            CancelKnockback();
            ResetAnimState();
			SetMoveMode(0);
		}

		/// <summary>
		/// Restores a unit when the player continues after failure. Enemies with the tag checked
		/// below are removed; other enemies go back to the first free cell of floor 0 with route
		/// memory cleared. Gates stop their playable, and gimmicks and buffs get their own continue
		/// hook.
		/// </summary>
		public void ExecContinue()
		{
			CancelKnockback();
			ResetAnimState();
			SetMoveMode(0);

			if (side == ENEMY_SIDE)
			{
				if (spec.tags != null && spec.tags.Contains("タイムキーパー"))
				{
					Clear();
					Destroy(gameObject);
				}
				else
				{
					// The destination comes from RespownPos, which can return initPos_ when no
					// cell is free.
					chipPos_ = RespownPos();
					nextPos_ = chipPos;
					succRoute = dmChipPos.zero;
					missRoute = null;
                    transform.position = quest.map.ChipPos2World(chipPos);
                    walkDistance = 0;
                    if (floor != null)
                        floor.UnregistCharamap(this);

                    RegistFloor();
				}
			}

			if (spec.type == dmElementData.ElementType.Gate)
			{
				var playable = child.GetComponent<PlayableDirector>();
				if (playable != null)
					playable.Stop();
			}

			if (this.gimmick != null)
				this.gimmick.ExecContinue(quest, this);

			this.buffs.ExecContinue(quest, this);
    }

		/// <summary>
		/// Scans floor 0 by increasing x and, within each column, by decreasing z. It returns the
		/// first cell the unit can move to. If none is free, it returns the spawn cell.
		/// </summary>
		private dmChipPos RespownPos()
		{
			var floor = quest.map.floors[0];
			var sizex = floor.spec.size.x;
			var sizez = floor.spec.size.z;
			for (int x = 0; x < sizex; x++)
			{
				for (int z = sizez - 1; z >= 0; z--)
				{
					if (floor.CanMove(this, x, z))
						return new dmChipPos(x,z);
				}
			}
			return this.initPos_;
		}

		/// <summary>
		/// On quest finish, enemies still standing play their down motion.
		/// </summary>
		private void DoFinish()
		{
            CancelAttack();
			if (side == ENEMY_SIDE && animstate_ != AnimState.Dead)
				SetAnimState(AnimState.Dead);
        }

        private void DoResult()
		{
		}

		private float apotosis_ = 0;
		/// <summary>
		/// Runs once on the Dead frame: voice, mana and gate update. An obstacle also marks routes
		/// stale. Clear then unhooks the unit from the world before the death animation coroutine
		/// starts.
		/// </summary>
		private void ExecDead()
		{
            quest.DebugLog("DEAD:" + objectNo.ToString() + ":" +  charaName);
            PlayVoice(dmVoiceData.Type.Down);
		    // Mana depends on the unit type; see DeadManaPool.
		    quest.AddMana(DeadManaPool());

			if (spec.type == dmElementData.ElementType.Gate)
				ExecGate();

			if (spec.type == dmElementData.ElementType.Obstacle && floor != null)
				floor.SetDartyRouteMissingMap();

			Clear();
			SetState(State.DeadWait);
			StartCoroutine(DeadWork());
		}

		/// <summary>
		/// Death triggers: live count down, kill counts by type, an enemy-kill record with rewards,
		/// the remaining-enemy count (skipped for no-limit waves), a per-division count for friends
		/// and a count for help characters. It runs from ExecRemove after the death animation.
		/// </summary>
		private void ExecDeadTriggerCond()
		{
			quest.ChangeAddTriggerCond(dmTrigger.LiveCount, side, baseElementNo, spec.tags, 0, 0, null, -1);

			if (spec.type == dmElementData.ElementType.Enemy)
				quest.SetEnemyKilled(transform.position, spec.baseElementNo, enemyNo, appearno_, rewards_);

			quest.ChangeAddTriggerCond(dmTrigger.Killed, side, baseElementNo, spec.tags, 0, 0, null, 1);

			switch (spec.type)
			{
				case dmElementData.ElementType.Circle:	quest.ChangeAddTriggerCond(dmTrigger.TotalKilledCountCircle, 0, 0, null, 0, 0, null, 1); break;
				case dmElementData.ElementType.Daemon:	quest.ChangeAddTriggerCond(dmTrigger.TotalKilledCountDaemon, 0, 0, null, 0, 0, null, 1); break;
				case dmElementData.ElementType.Enemy:
					if (!nolimitEnemy)
						quest.ChangeAddTriggerCond(dmTrigger.CurrEnemyRemain, 0, 0, null, 0, 0, null, -1);
					break;
				case dmElementData.ElementType.Gimmick:	quest.ChangeAddTriggerCond(dmTrigger.TotalKilledCountGimmick, 0, 0, null, 0, 0, null, 1); break;
				case dmElementData.ElementType.Gate:							    	break;
				case dmElementData.ElementType.Monster:	quest.ChangeAddTriggerCond(dmTrigger.TotalKilledCountMonster, 0, 0, null, 0, 0, null, 1); break;
				case dmElementData.ElementType.Obstacle:quest.ChangeAddTriggerCond(dmTrigger.TotalWallBrokenCount, 0, 0, null, 0, 0, null, 1); break;
			}

			if (side == FRIEND_SIDE) // パーティ属性でキルされたことをトリガー
				quest.ChangeAddTriggerCond(dmQuest.GetDivisionTrigger(spec.division, dmTrigger.TotalKilledCountVoid), 0, 0, null, 0, 0, null, 1);

			if (isHelpChara)
				quest.ChangeAddTriggerCond(dmTrigger.TotalKilledHelpChara, side, baseElementNo, spec.tags, objectNo, 0, null, 1);
		}

		/// <summary>
		/// Gates play their director and wait its duration. Other units with an animator play Dead
		/// and wait for the "dead" state. Then the remove effect spawns and the state moves to
		/// Remove.
		/// </summary>
		private IEnumerator DeadWork()
		{
            if (spec.type == dmElementData.ElementType.Gate)
			{
				var playable = child.GetComponent<PlayableDirector>();
				if (playable!= null)
				{
					playable.Play(playable.playableAsset, DirectorWrapMode.Hold);
					quest.se.PlayDead(this);
					yield return new WaitForSeconds((float)playable.duration);
				}
			}
			else
			{
				// ダウンモーションを再生する
				var animator = model != null ? model.GetComponent<Animator>() : null;
				if (animator != null)
				{
					SetAnimState(AnimState.Dead);
					dmDebug.Log("WAIT DEAD MOTION:" + objectNo.ToString() + ":" + charaName);
					yield return new WaitForAnimation(animator, 0, "dead", spec.name, spec.type == dmElementData.ElementType.Gimmick);
					dmDebug.Log("DEAD MOTION DONE:" + objectNo.ToString() + ":" + charaName);
				}
			}
			dmDebug.Log("DEAD EFFECT:" + objectNo.ToString() + ":" + charaName);
			quest.MakeRemoveEffect(this);
			dmDebug.Log("REMOVE:" + objectNo.ToString() + ":" + charaName);
			SetState(State.Remove);
        }

		private void ExecDeadWait()
		{
		}

		private void ExecRemove()
		{
			ExecDeadTriggerCond();
			ClearObject();
		}

		/*
		 * ---------------------------------------------------------
		 * 
		 * スキルゲージ
		 * 
		 */ 

		public const int SKILLGAUGE_INCREASE_PERSECOND		= 2;
		/// <summary>
		/// Besides the gauge bonus, KILL is reused as the x-distance multiplier in TargetOrder.
		/// </summary>
		public const int SKILLGAUGE_INCREASE_KILL			= 10;
		public const int SKILLGAUGE_INCREASE_DAMAGED		= 2;

		/// <summary>
		/// Accumulates quest time and reports the whole seconds as a max-type LifeTime trigger.
		/// </summary>
		private void ExecLifeTime()
		{
			lifeTime_ += quest.deltaTime;
		    quest.ChangeMaxTriggerCond(dmTrigger.LifeTime, side, baseElementNo, spec.tags, objectNo, 0, null, (int)(lifeTime_));
		}

		/// <summary>
		/// Adds 2 gauge points each time a full second of quest.lap has passed since the last tick.
		/// If lap jumps 2.5 seconds in one frame, only one tick is added.
		/// </summary>
		private void ExecSkillGauge()
		{
		    if (quest.lap >= lastSkillGaugeTime_ + 1.0f)
			{
				skillGauge += SKILLGAUGE_INCREASE_PERSECOND;
				lastSkillGaugeTime_ = quest.lap;
			}
		}

		/// <summary>
		/// Runs always-timed passives each frame. When buffs.Update reports a change, it rebuilds
		/// attack data, seal, speed, move tags, hate, confusion and spawn frequency from the base
		/// values.
		/// </summary>
		private void ExecBuff()
		{
			AwakePassiveSkillAlways();
			if (buffs.Update(quest, this))
			{
				var atkbuff = buffs.AffectAttackConstancy(quest, this);
				atkbuff.SetupAttackData(ref attackData_, chara.attack);
                seal_ = atkbuff.seal;
				var movebuff = buffs.AffectMove(quest, this);
				move_.speed = movebuff.SpeedSetup(spec.move.speed);
				move_.tags = movebuff.TagSetup(spec.move.tags);
				hate_ = movebuff.hate;
				SetConfuse(movebuff.confuse);
				SetPopFrequency(movebuff.popFrequency);

            }
		}

		/// <summary>
		/// Returns true while evolution runs so the caller skips AI. Evolution starts either
		/// because the quest already flags this base element as evolved, or because the unit's own
		/// trigger fires. In the second case it flags the base spec first, so other copies follow.
		/// </summary>
		private bool ExecRealTimeEvolve()
		{
			if (this.realtimeEvolveRoutine != null)
				return true;

			if (this.spec.realtimeEvolve == null)
				return false;

			if (this.spec.realtimeEvolve.elementNo == 0)
				return false;

			if (quest.GetRealtimeEvolve(this.baseElementNo))
			{
				Debug.LogWarning("RunRealTimeEvolve Exec by Other => " + ToString());
				this.realtimeEvolveRoutine = StartCoroutine(RunRealTimeEvolve());
				return true;
			}

			if (quest.setting.canRealtimeEvolve && quest.CheckTrigger(this, this.spec.realtimeEvolve.trigger))
			{
				Debug.LogWarning("RunRealTimeEvolve Exec by Self => " + ToString());
				// 変化を禁止するフラグを立てる
				quest.SetRealtimeEvolve(spec.realtimeEvolveBaseSpec);
				this.realtimeEvolveRoutine = StartCoroutine(RunRealTimeEvolve());
				return true;
			}
			return false;
		}

		/// <summary>
		/// Waits for bundles, then either evolves at once if hidden or plays the effect. The old
		/// model is destroyed at 0.2 s of playable time and the new one built at
		/// REALTIME_EVOLVE_TIME. It always lasts at least REALTIME_EVOLVE_TIME of lap before
		/// clearing the routine, which releases the AI.
		/// </summary>
		private IEnumerator RunRealTimeEvolve()
		{
			Debug.LogWarning("RunRealTimeEvolve Start => " + ToString());

			while (!quest.asyncLoadManager.isLoaded)
				yield return null;

			var now = quest.lap;
			// A hidden unit skips the effect and swaps the model at once, but still waits the full
			// time.
			if (!this.visible)
			{
				Debug.LogWarning("RunRealTimeEvolve Unvisible => " + ToString());
				SetupRealTimeEvolve();

				while (quest.lap < now + REALTIME_EVOLVE_TIME)
					yield return null;

				realtimeEvolveRoutine = null;
				isRealtimeEvolve_ = true;
				yield break;
			}

			if (this.voice != null)
			{
				var clip = voice.GetAudioClip(dmVoiceData.Type.RealtimeEvolve, this.spec.type, chara.maten);
				if (clip != null)
					quest.PlayVoice(objectNo, clip);
			}

			var effect = Instantiate<GameObject>(dmBundleManager.Get().GetPrefab("effect/", "realtimeevolve", "revolution"), transform, false);
			this.realtimeEvolvePlayable = effect.GetComponent<PlayableDirector>();
			this.realtimeEvolvePlayable.extrapolationMode = DirectorWrapMode.Hold;
			if (!this.realtimeEvolvePlayable.playOnAwake)
				this.realtimeEvolvePlayable.Play();

			// Playable-time thresholds for removing the old model and creating the new one.
			var removeTiming = 0.2f;
			var createTiming = REALTIME_EVOLVE_TIME;
			var remove = false;
			var create = false;
			// Stops before the frame that would run past the playable's end, because Hold
			// extrapolation would otherwise keep it at the end indefinitely.
			while (this.realtimeEvolvePlayable.time + quest.deltaTime <= this.realtimeEvolvePlayable.duration)
			{
				// 途中で描画を無効にされたらキャンセル
				if (!this.visible)
				{
					// If the unit is hidden midway, it finishes the swap right away, but only if
					// the new model was not built yet.
					if (!create)
						SetupRealTimeEvolve();

					break;
				}

				// 変身前を削除
				if (!remove && this.realtimeEvolvePlayable.time >= removeTiming)
				{
					// child_ and model_ are nulled so nothing else uses the destroyed model before
					// the new one exists.
					DestroyImmediate(child);
					remove = true;
					child_ = null;
					model_ = null;
				}

				if (!create && this.realtimeEvolvePlayable.time >= createTiming)
				{
					create = true;
					// 変身後を作る
					SetupRealTimeEvolve();
				}
				yield return null;
			}

			Destroy(effect);
			Debug.LogWarning("RunRealTimeEvolve EffectFinish => " + ToString());

			// Pads the total duration to REALTIME_EVOLVE_TIME measured from the start.
			while (quest.lap < now + REALTIME_EVOLVE_TIME)
				yield return null;

			realtimeEvolvePlayable = null;
			realtimeEvolveRoutine = null;

			Debug.LogWarning("RunRealTimeEvolve Finish => " + ToString());
		}

		/// <summary>
		/// Copies the character's passive skills, then adds bonus skills from opened events whose
		/// special model matches this quest and whose entry names this unit's base element.
		/// </summary>
		private void SetupPassiveSkill()
		{
			if (this.chara.passiveSkillCount > 0)
				this.passiveSkills_ = new List<dmPassiveSkillData>(this.chara.passiveSkills);
			else
				this.passiveSkills_.Clear();

			if (quest.spec.specialModel != null)
			{
				foreach (var open in dmPlayer.Instance.openEvents)
				{
					if (open.specialModel != quest.spec.specialModel)
						continue;

					if (open.spec == null)
						continue;

					foreach (var bonusskill in open.spec.bonusSkills)
					{
						if (bonusskill.elementNo != spec.baseElementNo)
							continue;

						passiveSkills_.Add(bonusskill.passiveSkill);
					}
				}
			}
		}

		/// <summary>
		/// Swaps in the evolved element: new model, extra max HP, a new dmCharacter with the same
		/// progression, a new popup creature for circles or the daemon aura, then fresh attack,
		/// move, passives and AI. Buffs that depend on this unit are cleared.
		/// </summary>
		private void SetupRealTimeEvolve()
		{
			Debug.LogWarning("SetupRealtimeEvolve:" + ToString());
			var spec = dmElementDataSet.Get().Find(this.spec.realtimeEvolve.elementNo);
			GameObject child = Instantiate<GameObject>(dmBundleManager.Get().GetPrefab("model/", spec.bundle, spec.prefab), this.transform, false);
			SetupChild(child);

			// The name suffix is whatever charaName adds to the base name, so it can be reattached
			// to the evolved name.
			var maten = this.charaName.Replace(this.chara.name, string.Empty);
			// Only a gain in max HP is applied. A weaker evolved form keeps its current max.
			var addhp = spec.CalcMaxHp(chara.level) - this.spec.CalcMaxHp(chara.level);
			if (addhp > 0)
				AddMaxHP(addhp);

			var newchara = new dmCharacter();
			newchara.Setup(chara.characterNo, this.spec.realtimeEvolve.elementNo, chara.exp, chara.level, chara.maxLevel, chara.hpCoef, chara.atkCoef, chara.maten, chara.favFlag, chara.lockFlag, chara.newFlag);
			newchara.SetupSkillLevel(activeSkill, passiveSkills);

			// The new popup monster inherits skill levels from the old popup character, so
			// popupChara_ must already be set by SetupCircle.
			if (spec.type == dmElementData.ElementType.Circle)
			{
				var monster = new dmCharacter();
				monster.Setup(chara.characterNo, spec.circle.creatureNo, chara.exp, chara.level, chara.maxLevel, chara.hpCoef, chara.atkCoef, chara.maten, chara.favFlag, chara.lockFlag, chara.newFlag);
				monster.SetupSkillLevel(popupChara_.activeSkill, popupChara_.passiveSkills);
				this.popupChara_ = monster;
			}
			else if (spec.type == dmElementData.ElementType.Daemon)
			{
				realtimeEffect_ = quest.CreateDaemonEffectForRealtimeEvolve(gameObject);
			}

			ClearAi();

			this.chara_ = newchara;
			this.charaName = this.chara.name + maten;

			attackData_ = (dmAttackData)chara.attack.Clone();
			move_ = (dmMoveAttr)chara.elem.move.Clone();
			SetupPassiveSkill();

			// 変身後に消えるastuteスキルを削除
			quest.SetBuffClearOnDependency(objectNo);

			AwakePassiveSkillSummon();

			// アニメーションをIdleに設定
			this.animstate_ = AnimState.Init;
			SetAnimState(AnimState.Idle);

			InitAi();
		}

		private dmGimmickBase gimmick;
		public dmGimmickBase gimmickData { get { return this.gimmick; } }

		/// <summary>
		/// Builds the gimmick behaviour on first use, then updates it each frame. While not
		/// attacking or walking it picks a target: itself for around-range abilities, a scouted
		/// enemy when it has a detect range, otherwise the first target-side unit standing in its
		/// own cell. With no target and speed above zero, it walks to the primary target or the
		/// side's common target.
		/// </summary>
		private void ExecGimmick()
		{
			if (this.gimmick == null)
			{
				this.gimmick = dmGimmickBase.MakeGimmick(quest, this);
				this.gimmick.Start(quest, this);
			}

			this.gimmick.Update(quest, this);

			// 攻撃モードであればその結果を優先
			if (actmove_ == ActMode.Attack)
			{
				ExecAttack();
			}
			else if (!ExecWalk())
			{
				dmQuestChara achara = null;

				if (attackData.abilities != null && attackData.abilities.Count > 0)
				{
					// 攻撃範囲内にいる
					if (attackData.abilities[0].range == dmAbilityData.Range.Around)
					{
						// 攻撃可
						if (!attackDisable_)
							achara = this;
					}
					else
					{
						if (spec.detectRange > 0)
						{
							achara = ScoutEnemy();
						}
						else
						{
							// Walks this cell's chain. A unit being knocked back is taken at once.
							// A unit that is nearly centred on the cell is taken unless a
							// knocked-back unit follows it in the chain.
							for (var target = floor.charamap(chipPos); target != null && achara == null; target = target.nextchara(chipPos))
							{
								if (target.objectNo == objectNo)
									continue;

								if (attackData.abilities[0].isTargetSide(target))
								{
									// 様子見(動いている）なら襲う
									if (target.isKnockbackMoving)
									{
										achara = target;
										break;
									}
									else if (target.walkDistance <= 0.1f)
									{
										achara = target;
									}
								}
							}
						}
					}
				}

				if (achara != null)
				{
					Debug.Log("GIMMICK " + charaName + " AWAKE TO " + achara.charaName);
					SetAttackTarget(achara);
					ExecAttack();
				}
				else if (move.speed > 0)
				{
					// A primary target overrides the common destination. A destination on another
					// floor is flattened to this floor unless the unit can use transporters.
					if (this.primaryTarget.HasValue)
					{
						SetMoveTarget(this.primaryTarget.Value);
					}
					else
					{
						var dest = quest_.map.CommonTargetBySide(side);
						if (dest.y != chipPos.y && !move.isEnableTag(dmMoveAttr.Tag.Transporter))
							dest.y = chipPos.y;
						SetMoveTarget(dest);
					}
				}
			}
		}

		/// <summary>
		/// Decides whether an enemy fires its active skill this frame. It needs a full gauge, no
		/// seal, no hold on the attack wait, and no movement. The skill is flagged only when an
		/// ability can actually hit from the current cell.
		/// </summary>
		private void ExecEnemy()
		{
			if (this.activeSkill == null)
				return;

			if (this.seal)
				return;

			if (attackingWaitFlag_ > 0)
				return;

			// 移動中なら魔法を使わない
			if (this.isMoving)
				return;

			if (skillGauge < activeSkill.maxSkillGauge)
				return;

			// friend is true when any ability targets the side this unit's normal attack aims at.
			var friend = false;
			var side = attackTargetSide;
			foreach (var ab in activeSkill.abilities)
			{
				if (ab.side == side)
				{
					friend = true;
					break;
				}
			}

			// Aimed at the current attack target: if any ability is an attack, only an attack
			// ability in range counts. Otherwise any ability in range counts.
			if (friend)
			{
				if (attackTarget_ == null)
					return;

				bool exists_attack = false;
				bool in_attack_postion = false;
				bool active = false;

				foreach (var ability in activeSkill.abilities)
				{
					bool isAttackType = ability.type == dmAbilityData.Type.Attack;
					if (isAttackType)
						exists_attack = true;

					if (floor.CanAttack(this.attackPos, this.angle, ability, attackTarget_))
					{
						if (isAttackType)
							in_attack_postion = true;
						active = true;
					}
				}

				if (exists_attack)
				{
					if (in_attack_postion)
						AwakeActiveSkill();
				}
				else if (active)
				{
					AwakeActiveSkill();
				}
			}
			else
			{
				// Otherwise the skill fires if any ability has a target from the current cell and
				// angle.
				foreach (var ability in activeSkill.abilities)
				{
					if (floor.HasAttackTarget(quest, this, chipPos, angle, ability))
					{
						AwakeActiveSkill();
						break;
					}
				}
			}
		}


		/// <summary>
		/// The countdown is scaled by popFrequency_. With popPeriod 10 and a frequency of 1.5, a
		/// spawn comes about every 6.7 seconds. Each spawn is tagged with this circle's object
		/// number, named with a suffix, and counted for summon triggers.
		/// </summary>
		private void ExecCircle()
		{
			if (spec.circle == null)
				return;

			nextPopupTime_ -= quest.deltaTime * popFrequency_;
			if (nextPopupTime_ > 0)
				return;

			if (popupChara_ == null)
			{
				Debug.LogError("CIRCLE BUT NOT MONSTER REGISTED");
				return;
			}

			var newobj = quest.CreateObject(popupChara_, chipPos);
			newobj.summonCircle_ = this.objectNo;
			newobj.charaName = newobj.chara.name + namepostfixer_.postfix;
            nextPopupTime_ = spec.circle.popPeriod;

            quest.ChangeSummonCountCond(newobj.chara.baseElementNo, newobj.side, newobj.spec.type, newobj.spec.division, newobj.spec.tags);
		}

		/// <summary>
		/// In Ready the countdown does not run, so a circle spawns only while nextPopupTime_ is
		/// still zero or below.
		/// </summary>
		private void ExecReadyCircle()
		{
			if (spec.circle == null)
			{
				Debug.LogError("SPEC.CIRCLE DATA LOST:" + spec.Dump());
				return;
			}

			if (nextPopupTime_ > 0)
				return;

			if (popupChara_ == null)
			{
				Debug.LogError("CIRCLE BUT NOT MONSTER REGISTED");
				return;
			}

			Debug.Log("CALL MONSTER:" + popupChara_.ToString());
			var newobj = quest.CreateObject(popupChara_, chipPos);
			newobj.charaName = newobj.chara.name + namepostfixer_.postfix;
			newobj.summonCircle_ = this.objectNo;
            nextPopupTime_ = spec.circle.popPeriod;

            quest.ChangeSummonCountCond(newobj.chara.baseElementNo, newobj.side, newobj.spec.type, newobj.spec.division, newobj.spec.tags);
        }

		private float chipEntryTime_;

		private void ExecObstacle()
		{
		}

		/// <summary>
		/// Distinct damage divisions received. The count feeds the DefCountDivision max trigger.
		/// </summary>
		private HashSet<dmElementData.DivisionType> damagedDivisions = new HashSet<dmElementData.DivisionType>();

		/// <summary>
		/// Publishes the gate's HP each frame and once more at death.
		/// </summary>
		private void ExecGate()
		{
			quest.ChangeSetTriggerCond(dmTrigger.CurrMasterGateHp, 0, 0, null, 0, 0, null, hp);
		}
		
		// 召喚者の前をブロックするように待機する
		private void ExecReadyMove()
		{
			// Steps off the summoning circle's cell onto the first free orthogonal neighbour,
			// checked in the order x-1, z-1, z+1, x+1. A unit that is not on its circle stays in
			// move mode.
			if (!canMove)
				return;
			
			if (ExecWalk())
				return;

			var my = quest.charaByObjNo(this.summonCircle);
			if (my != null && chipPos == my.chipPos)
			{
				bool exit = false;
				dmChipPos p = chipPos;
				for (int x = chipPos.x - 1; x <= chipPos.x + 1; x++) {
					for (int z = chipPos.z - 1; z <= chipPos.z + 1; z++) {
						if (x == chipPos.x && z == chipPos.z)
							continue;
						if (x != chipPos.x && z != chipPos.z)
							continue;
						p.x = x; p.z = z;
						if (floor.CanMove(this, p, false))
						{
							SetMoveTarget(p);
							exit = true;
							break;
						}
					}
					if (exit)
						break;
				}
			}
			else
				SetMoveMode(0);
		}
        /// <summary>
        /// Counts in-range targets in each direction from this cell. It picks the movable neighbour
        /// direction with the fewest targets, and ties keep the lower direction index. It returns
        /// false when no target is in range or no neighbour is free.
        /// </summary>
        bool ScoutBypath(out dmChipPos pos)
        {
            var weightmap = new int[5];
            var charas = floor.charas.Where(x => 
                x.objectNo != objectNo 
                && IsTarget(this, x, dmQuestChara.AttackType.Damage) 
                && Distance(this, x) <= spec.detectRange);

            if (charas.Count() == 0)
            {
                pos = dmChipPos.zero;
                return false;
            }

            foreach (var c in charas)
            {
                var direct = (int)this.chipPos.whereFromMe(c.chipPos);
                weightmap[direct]++;
            }

            var mindir = 0;
            for (int i = 1; i < weightmap.Length; i++)
            {
                var ch = this.chipPos;
                ch.Step((dmChipPos.Dir)i, 1);
                if (!floor.CanMove(this, ch))
                    continue;

                if (mindir == 0 || weightmap[mindir] > weightmap[i])
                    mindir = i;
            }

            pos = this.chipPos;
            pos.Step((dmChipPos.Dir)mindir, 1);
            return mindir != 0;
        }

        /// <summary>
        /// If the unit stands on a transporter's source cell, it starts the warp and returns true.
        /// Cross-floor transporters need the transporter move tag.
        /// </summary>
        private bool ExecFloorGimmick()
		{
			foreach (var trans in quest.map.spec.transporters)
			{
				if (trans.from != chipPos)
					continue;

				if (trans.from.y != trans.dest.y && !move.isEnableTag(dmMoveAttr.Tag.Transporter))
					continue;

				Debug.Log("RUN TRANSPORTERS:" + chara.ToString() + " to " + trans.ToString());
				StartAction("transporter");
				StartCoroutine(RunTransporter(trans));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Counts as an action, so the AI is paused for the 0.3 s hidden interval before the warp.
		/// </summary>
		private IEnumerator RunTransporter(dmQuestData.dmTransporterData spec)
		{
			SetVisible(false);
			yield return new WaitForSeconds(0.3f);

			SetWarp(spec.dest);
			SetVisible(true);

			FinishAction("transporter");
		}

		/// <summary>
		/// Movement decision order: finish the current walk, take a transporter, escape being
		/// stuck, wander when confused, go to a forced primary target, follow the guide stone, move
		/// to or hold a holding area, run the AI-specific step, then attack a scouted target or
		/// walk to the primary or common target.
		/// </summary>
		private void ExecMove()
		{
            if (canMove && ExecWalk())
                return;

            if (ExecFloorGimmick())
                return;

            // The current cell is not passable for this unit, so it tries to step or break out.
            // Rear guards refresh their reference unit first.
            if (!floor.CanMove(this, chipPos, angle, false))
            {
                switch(spec.ai)
                {
                    case dmElementData.AI.RearGuard:
                    case dmElementData.AI.LongRangeHeal:
                        ExecUpdateRearGuard();
                        break;
                }

                if (MoveToStackOut())
                {
                    return;
                }
            }

            if (confuse)
            {
                switch(spec.ai)
                {
                    case dmElementData.AI.RearGuard:
                    case dmElementData.AI.LongRangeHeal:
                        ExecUpdateRearGuard();
                        break;
                }
                MoveInConfure();
                return;
            }

			if (forcePrimaryTarget && HasPrimaryTarget)
            {
                switch(spec.ai)
                {
                    case dmElementData.AI.RearGuard:
                    case dmElementData.AI.LongRangeHeal:
                        ExecUpdateRearGuard();
                        break;
                }
                SetMoveTarget(this.PrimaryTarget);
				return;
			}
			
            if (floor.guideStone != null)
            {
                switch(spec.ai)
                {
                    case dmElementData.AI.RearGuard:
                    case dmElementData.AI.LongRangeHeal:
                        ExecUpdateRearGuard();
                        break;
                }

                if (floor.guideStone.AffectWork(this))
                    return;
            }

			// 保持エリアへの移動を優先で処理
			if (spec.type == dmElementData.ElementType.Monster)
			{
				var holding = ScoutHolding();
				if (holding != null)
				{
					if (!InHoldingArea)
					{
						// The route result equals chipPos when the area cannot be reached, and the
						// unit then continues with the rest of the decision.
						var newpos = floor.CalcRoute(quest, dmFloor.RouteMode.CharaStack, objectNo, side, spec.intelligent, move.isPhantom, move.isFlight, move.isTransporter, attackData.canBrokenObstacle, spec.canStack, spec.chipSize, chipPos, holding.chipPos);
						if (newpos != chipPos)
						{
							SetMoveTarget(holding.chipPos);
							return;
						}
					}
					else
					{
						var achara = ScoutEnemy();
						if(achara != null)
						{
							SetAttackTarget(achara);
						}	
						return;
					}
				}
			}

    
			switch (spec.ai)
			{
				case dmElementData.AI.Escape:
                    {
                        dmChipPos pos;
                        if (ScoutBypath(out pos))
                        {
                            SetMoveTarget(pos);
                            return;
                        }
                    }
                    break;

                case dmElementData.AI.RearGuard:
				case dmElementData.AI.LongRangeHeal:
					if (ExecMoveRearGuard())
						return;
					break;

				case dmElementData.AI.MidFielder:
				case dmElementData.AI.MidFielderHeal:
					if (ExecMoveMidFielder())
						return;
					break;
			}

            // Fallback for every AI type whose own step did not commit.
            var achar = ScoutEnemy();
			if (achar != null)
			{
				SetAttackTarget(achar);
			}
			else if (this.primaryTarget.HasValue)
			{
				SetMoveTarget(this.primaryTarget.Value);
			}
			else
			{
				var dest = quest_.map.CommonTargetBySide(side);
				if (dest.y != chipPos.y && !move.isEnableTag(dmMoveAttr.Tag.Transporter))
					dest.y = chipPos.y;
				SetMoveTarget(dest);
			}
		}

		/// <summary>
		/// Movement filter for rear guards: stay behind the rear reference unit and off its column.
		/// With no reference, every move is refused.
		/// </summary>
		private bool CanMoveRearGuard(dmQuestChara my, dmChipPos pos)
		{
			if (rearman == null)
				return false;

			// 移動先が最後衛より前になったらNG
			if (IsFront(rearman.chipPos, pos))
				return false;

			// 横幅が最後衛と同じならNG
			if (rearman.chipPos.x == pos.x)
				return false;

			return true;
		}

		private void ExecUpdateRearGuard()
		{
            int v, l;
            rearman = findRearman(out v, out l);
		}

		/// <summary>
		/// Installs the rear-guard filter. It attacks the best in-range target if one is
		/// attackable. Otherwise it moves one column behind the rear reference unit, or to the
		/// nearest free cell in that column, searching alternately toward +z and -z.
		/// </summary>
		private bool ExecMoveRearGuard()
		{
			if (this.canmove_call_ == null)
				this.canmove_call_ = new CanMove(CanMoveRearGuard);

			var isheal = targetIsFriend();

			foreach (var target in floor.charas.Where(x =>
				x.objectNo != objectNo &&
				x.spec.type != dmElementData.ElementType.Obstacle &&
				IsTarget(this, x, isheal) &&
				Distance(this, x) <= spec.detectRange)
				.OrderBy(x => TargetOrder(this, x)))
			{
				if (floor.CanAttack(this, attackData, target))
				{
					SetAttackTarget(target);
					return true;
				}
			}

			//　後ろに居る
            int v, l;
            rearman = findRearman(out v, out l);
			if (rearman != null && rearman.objectNo != objectNo)
			{
				// 最後衛までたどれる位置を選択する
				var tgt = rearman.chipPos;
				// For friends v is -1, so the target column is rearman.x + 1. For enemies it is x
				// - 1, which is one column behind in both cases.
				tgt.x -= v;
				if (floor.CanMove(this, tgt))      // 真後ろに移動できたら待機する
				{
					SetMoveTarget(tgt);
					return true;
				}
				for (int i = 1; i < floor.spec.size.z; i++)
				{
					var toL = tgt;
					toL.z += i;
					if (floor.CanMove(this, toL))
					{
						SetMoveTarget(toL);
						return true;
					}
					var toR = tgt;
					toR.z -= i;
					if (floor.CanMove(this, toR))
					{
						SetMoveTarget(toR);
						return true;
					}
				}
			}

			return false;
		}

		private void InitMoveMidFielder()
		{
			if (midfielder_move_ == null)
			{
				midfielder_move_ = new MidFielderMove();
				this.canmove_call_ = new CanMove(midfielder_move_.CanMove);
				this.scoutenemy_filter_ = new ScoutEnemyFilter(midfielder_move_.CanScoutEnemy);
				onUpdateEvent.AddListener(midfielder_move_.Update);
			}
		}

		/// <summary>
		/// Installs the mid-fielder filter if InitAi did not, and always returns false so ExecMove
		/// continues to the general scouting step.
		/// </summary>
		private bool ExecMoveMidFielder()
		{
			if (midfielder_move_ == null)
			{
				midfielder_move_ = new MidFielderMove();
				this.canmove_call_ = new CanMove(midfielder_move_.CanMove);
				this.scoutenemy_filter_ = new ScoutEnemyFilter(midfielder_move_.CanScoutEnemy);
				onUpdateEvent.AddListener(midfielder_move_.Update);
			}
			return false;
		}

        /// <summary>
        /// Movement filter for mid-fielders. Each frame it records the front-most normal ally and
        /// whether the unit is on the quest's front floor. While both hold, it refuses moves and
        /// attack cells ahead of that ally unless they are in the unit's own column.
        /// </summary>
        private class MidFielderMove
        {
            dmQuestChara frontman_;
            bool frontfloor_;

            public MidFielderMove()
            {
            }

            public void Update(dmQuestChara chara)
            {
                int vector;
                int lastpos;
                frontman_ = chara.findFrontman(out vector, out lastpos);

                if (frontman_ == null)
                {
                    frontfloor_ = false;
                    return;
                }

                frontfloor_ = chara.quest.InFrontFloor(chara);
            }

            public bool CanScoutEnemy(dmQuestChara my, dmQuestChara target, int x, int z)
            {
                var ch = new dmChipPos(x, my.chipPos.y, z);
                return CanMove(my, ch);
            }

            public bool CanMove(dmQuestChara my, dmChipPos pos)
            {
                if (!frontfloor_)
                    return true;

                if (frontman_ == null)
                    return true;

                if (my.chipPos.x == pos.x) // 横幅が最前線と同じならOK
                    return true;

                if (my.IsFront(frontman_.chipPos, pos))
                    return false;

                return true;
            }
        }

		/// <summary>
		/// True when pos is on the frontline column and some unit in that cell's chain has a
		/// short-range attack.
		/// </summary>
		private bool IsFrontlineWithInfighter(dmChipPos frontline, dmChipPos pos)
		{
			if (frontline.x != pos.x)
				return false;

			for (var friend = floor.charamap(pos); friend != null; friend = friend.nextchara(pos))
			{
				if (!friend.attackData.isLongRange)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Front means lower x for friends and higher x for enemies.
		/// </summary>
		private bool IsFront(dmChipPos basePos, dmChipPos targetPos)
		{
			CallIsFront isFront = side == FRIEND_SIDE ? (CallIsFront)IsFrontFriend : IsFrontEnemy;
			return isFront(basePos, targetPos);
		}

		/// <summary>
		/// Finds the front-most same-side unit with normal AI, skipping obstacles, gates, circles
		/// and gimmicks that cannot move. The out values give the side's forward step and the first
		/// column past the edge.
		/// </summary>
		private dmQuestChara findFrontman(out int vector, out int lastpos)
		{
			CallIsFront isFront;
			if (side == FRIEND_SIDE)
			{
				vector = 1;
				lastpos = floor.spec.size.x;
				isFront = IsFrontFriend;
			}
			else
			{
				vector = -1;
				lastpos = -1;
				isFront = IsFrontEnemy;
			}

			dmQuestChara front = null;

			foreach (var c in floor.charas)
			{
				if (c.spec.type == dmElementData.ElementType.Obstacle)
					continue;

				if (c.spec.type == dmElementData.ElementType.Gate)
					continue;

				if (c.spec.type == dmElementData.ElementType.Circle)
					continue;

				if (side != c.side)
					continue;

				if (c.spec.ai != dmElementData.AI.Normal)
					continue;

				if (c.spec.type == dmElementData.ElementType.Gimmick && !c.canMove)
					continue;

				if (front == null || isFront(front.chipPos, c.chipPos))
					front = c;
			}

			return front;
		}

		/// <summary>
		/// Picks the rear-most same-side unit that is not rear-guard, healer or long-range-keep AI.
		/// It prefers the rear-most of those standing ahead of this unit, so a rear guard lines up
		/// behind the closest frontline unit rather than behind itself.
		/// </summary>
		private dmQuestChara findRearman(out int vector, out int lastpos)
		{
			CallIsFront isFront;
			if (side == FRIEND_SIDE)
			{
				vector = -1;
				lastpos = -1;
				isFront = IsFrontFriend;
			}
			else
			{
				vector = 1;
				lastpos = floor.spec.size.x;
				isFront = IsFrontEnemy;
			}

			dmQuestChara rear = null;
			dmQuestChara frontrear = null;

			foreach (var c in floor.charas)
			{
				if (c.spec.type == dmElementData.ElementType.Obstacle)
					continue;

				if (c.spec.type == dmElementData.ElementType.Gate)
					continue;

				if (c.spec.type == dmElementData.ElementType.Circle)
					continue;

				if (side != c.side)
					continue;

				if (c.spec.ai == dmElementData.AI.RearGuard)
					continue;

				if (c.spec.ai == dmElementData.AI.LongRangeHeal)
					continue;

				if (c.spec.ai == dmElementData.AI.LongRangeKeep)
					continue;

				if (c.spec.type == dmElementData.ElementType.Gimmick && !c.canMove)
					continue;

				if (rear == null || !isFront(rear.chipPos, c.chipPos))
					rear = c;

				if (isFront(chipPos, c.chipPos))
				{
					if (frontrear == null || !isFront(frontrear.chipPos, c.chipPos))
						frontrear = c;
				}
			}

			return frontrear == null ? rear : frontrear;
		}

		/// <summary>
		/// Enemies count higher x as further forward.
		/// </summary>
		static bool IsFrontEnemy(dmChipPos basePos, dmChipPos targetPos)
		{
			return basePos.x < targetPos.x;
		}

		static bool IsFrontFriend(dmChipPos basePos, dmChipPos targetPos)
		{
			return basePos.x > targetPos.x;
		}

		/// <summary>
		/// Chooses the next step toward pos. It refuses when the unit cannot move, is already
		/// there, or needs a missing transporter. It may follow an earlier wrong route, or take a
		/// new random wrong step when a roll at or above spec.iq succeeds. It respects the AI
		/// filter and turns into an attack when the step is blocked by a breakable obstacle.
		/// </summary>
		public void SetMoveTarget(dmChipPos pos)
		{
			if (!canMove)
			{
				moveTarget_ = null;
				actmove_ = ActMode.Move;
				SetAnimState(AnimState.Idle);
				return;
			}

			if (!moveTarget_.HasValue && chipPos == pos)
			{
				actmove_ = ActMode.Move;
				SetAnimState(AnimState.Idle);
				return;
			}

			// Cross-floor goals are redirected to the transporter's source cell on this floor.
			if (pos.y != chipPos.y)
			{
				if (move.isEnableTag(dmMoveAttr.Tag.Transporter))
				{
					var trans = quest_.map.CalcTransporter(chipPos.y, pos.y);
					if (trans == null)
					{
						actmove_ = ActMode.Move;
						SetAnimState(AnimState.Idle);
						return;
					}
					pos = trans.from;
				}
				else
				{
					actmove_ = ActMode.Move;
					SetAnimState(AnimState.Idle);
					return;
				}
			}
			
			{
				// A previous deliberate detour is continued straight along its offset, provided
				// the filter allows it.
				dmChipPos straight;
				if (missRoute.HasValue && floor.CalcStraightRoute(out straight, quest, this, missRoute.Value))
				{
					if (canmove_call_ == null || canmove_call_(this, straight))
					{
						SetMoveTargetAndAngleRow(straight, false);
						actmove_ = ActMode.Move;
						return;
					}
				}
			}



			// CalcRoute returns the next cell toward pos, or chipPos when pos cannot be reached.
			var end = floor.CalcRoute(quest, dmFloor.RouteMode.CharaThrough, objectNo, side, spec.intelligent, move.isPhantom, move.isFlight, move.isTransporter, attackData.canBrokenObstacle, spec.canStack, spec.chipSize, chipPos, pos);
			this.missRoute = null;

			// ルートが見つからなかった
			if (chipPos == end && end != pos)
			{
				// No route was found, so the floor supplies a fallback cell.
				end = floor.GetTargetAtRouteMissing(this);
				dmDebug.Log("Route Lost from:" + chipPos.ToString() + ", dest:" + pos.ToString() + ", missing:" + end.ToString());
			}
			else if (!judgeMiss.Contains(chipPos) && chipPos + succRoute != end)
			{
				// The roll is uniform in [0, 1). With iq 0.8, about one step in five looks for a
				// wrong route. The check only happens when the planned step differs from the last
				// successful one and this cell has not rolled before.
				var casino = UnityEngine.Random.Range(0.0f, 1f);

                dmChipPos missroute;
				if (casino >= spec.iq && floor.CalcMissRoute(out missroute, quest, this, pos, end, succRoute))
				{
					judgeMiss.Add(chipPos);
					missRoute = (missroute - chipPos);
					end = missroute;
				}
			}

			// The AI filter can veto the chosen cell, which leaves the unit idle this frame.
			if (canmove_call_ != null && !canmove_call_(this, end))
			{
				actmove_ = ActMode.Move;
				SetAnimState(AnimState.Idle);
				return;
			}

			// If any cell of the footprint at the next step holds an obstacle that this unit does
			// not pass over, the unit attacks it instead of walking.
			if (attackData.canBrokenObstacle)
			{
				bool found = false;
				MakeChipSizeList(end, spec.chipSize, spec.chipMax, this.angle, (x, y, z) =>
				{
					for (var f = floor.charamap(x, z); f != null; f = f.nextchara(end))
					{
						if (f.spec.type != dmElementData.ElementType.Obstacle)
							continue;

						if (move.isPhantom || (move.isFlight && f.spec.style == dmElementData.Style.Stationary))
							continue;

						SetAttackTarget(f);
						found = true;
						break;
					}
				});
				if (found)
					return;
			}

			SetMoveTargetSub(end, false);

		}

		/// <summary>
		/// While confused, the unit attacks the first attackable target once per confusion spell,
		/// tracked by confuseAttack_. Otherwise it steps in a random direction or idles.
		/// </summary>
		private void MoveInConfure()
		{
			if (!confuseAttack_)
			{
				var isheal = targetIsFriend();
				foreach (var target in floor.charas.Where(x =>
					x.objectNo != objectNo &&
					x.spec.type != dmElementData.ElementType.Obstacle &&
					IsTarget(this, x, isheal) &&
					Distance(this, x) <= spec.detectRange)
					.OrderBy(x => TargetOrder(this, x)))
				{
					if (floor.CanAttack(this, attackData, target))
					{
						SetAttackTarget(target);
						confuseAttack_ = true;
						return;
					}
				}
			}

			// ランダムな方向へ移動
			var dir = (dmChipPos.Dir)UnityEngine.Random.Range(1, 5);
			// Range(1, 5) with ints returns 1 to 4, the four step directions.
			var next = dmChipPos.Step(chipPos, dir, 1);
			if (floor.CanMove(this, next, false))
				SetMoveTargetSub(next, false);
			else
				SetMoveMode(0);
		}

		/// <summary>
		/// Escapes an impassable cell. It tries a free neighbour, then a breakable obstacle next to
		/// it, then any attackable target, and finally a forced sideways step. It always reports
		/// that it committed.
		/// </summary>
		private bool MoveToStackOut()
		{
			dmChipPos target;
			if (MoveToStackOutSub(out target, false))
			{
				SetMoveTargetSub(target, true);
				return true;
			}

			if (attackData.canBrokenObstacle && MoveToStackOutSub(out target, true))
			{
				dmQuestChara wall = null;
				// target becomes an offset so it can be added to each cell of the footprint. Cells
				// still inside the current footprint are skipped.
				target -= chipPos;
				ChipSizeList((x, y, z) =>
				{
					if (wall != null)
						return;

					var p = new dmChipPos(target.x + x, target.y + y, target.z + z);
					if (inChipSize(p))
						return;

					for (var c = floor.charamap(p); c != null; c = c.nextchara(p))
					{
						if (c.chara.elemtype == dmElementData.ElementType.Obstacle)
						{
							wall = c;
							break;
						}
					}
				});

				if (wall != null)
				{
					SetAttackTarget(wall);
					isMoveStackOut = true;
					return true;
				}
			}

			var isheal = targetIsFriend();
			foreach (var enemy in floor.charas.Where(x =>
				x.objectNo != objectNo &&
				x.spec.type != dmElementData.ElementType.Obstacle &&
				IsTarget(this, x, isheal) &&
				Distance(this, x) <= spec.detectRange)
				.OrderBy(x => TargetOrder(this, x)))
			{
				if (floor.CanAttack(this, attackData, enemy))
				{
					SetAttackTarget(enemy);
					isMoveStackOut = true;
					return true;
				}
			}

			MoveToStackOutForce();
			return true;
		}

		/// <summary>
		/// Steps one column toward the middle of the floor. With a width of 9, x 4 and above moves
		/// to x-1, and x 3 or below moves to x+1.
		/// </summary>
		private void MoveToStackOutForce()
		{
			if (chipPos.x >= floor.spec.size.x / 2)
				SetMoveTargetSub(dmChipPos.Add(chipPos, -1, 0), true);
			else
				SetMoveTargetSub(dmChipPos.Add(chipPos, 1, 0), true);
		}

		/// <summary>
		/// Tries up or down first with roughly even odds. Range(0, 99) with ints yields 0 to 98, so
		/// 49 of 99 values start with Up.
		/// </summary>
		private bool MoveToStackOutSubZ(out dmChipPos target, bool canEntryObstacle)
		{
			if (UnityEngine.Random.Range(0, 99) >= 50)
			{
				target = dmChipPos.Step(chipPos, dmChipPos.Dir.Up, 1);
				if (floor.CanMove(this, target, canEntryObstacle))
					return true;

				target = dmChipPos.Step(chipPos, dmChipPos.Dir.Down, 1);
				if (floor.CanMove(this, target, canEntryObstacle))
					return true;
			}
			else
			{
				target = dmChipPos.Step(chipPos, dmChipPos.Dir.Down, 1);
				if (floor.CanMove(this, target, canEntryObstacle))
					return true;

				target = dmChipPos.Step(chipPos, dmChipPos.Dir.Up, 1);
				if (floor.CanMove(this, target, canEntryObstacle))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Friends try Left first and enemies try Right first.
		/// </summary>
		private bool MoveToStackOutSubX(out dmChipPos target, bool canEntryObstacle)
		{
			if (side == FRIEND_SIDE)
			{
				target = dmChipPos.Step(chipPos, dmChipPos.Dir.Left, 1);
				if (floor.CanMove(this, target, canEntryObstacle))
					return true;

				target = dmChipPos.Step(chipPos, dmChipPos.Dir.Right, 1);
				if (floor.CanMove(this, target, canEntryObstacle))
					return true;
			}
			else
			{
				target = dmChipPos.Step(chipPos, dmChipPos.Dir.Right, 1);
				if (floor.CanMove(this, target, canEntryObstacle))
					return true;

				target = dmChipPos.Step(chipPos, dmChipPos.Dir.Left, 1);
				if (floor.CanMove(this, target, canEntryObstacle))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Without obstacle entry, vertical steps come first. When obstacles may be entered,
		/// horizontal steps come first.
		/// </summary>
		private bool MoveToStackOutSub(out dmChipPos target, bool canEntryObstacle)
		{
			if (canEntryObstacle)
			{
				if (MoveToStackOutSubX(out target, true))
					return true;

				if (MoveToStackOutSubZ(out target, true))
					return true;
			}
			else
			{
				if (MoveToStackOutSubZ(out target, false))
					return true;

				if (MoveToStackOutSubX(out target, false))
					return true;
			}
			return false;
		}

		/// <summary>
		/// succRoute records the step just taken, so SetMoveTarget can tell whether the next
		/// planned step differs and a wrong-route roll is allowed.
		/// </summary>
		void SetMoveTargetSub(dmChipPos pos, bool isMoveStackOut)
		{
			SetMoveTargetAndAngleRow(pos, isMoveStackOut);
			succRoute = pos - chipPos;
			actmove_ = ActMode.Move;

			if (chipPos == pos || !(moveTarget.HasValue))
				SetAnimState(AnimState.Idle);
		}

        /// <summary>
        /// For normal moves, a target the unit cannot enter from this direction clears moveTarget_.
        /// Stack-out moves skip that check. The yaw to the cell is stored, so ExecWalk turns before
        /// walking.
        /// </summary>
        void SetMoveTargetAndAngleRow(dmChipPos pos, bool execMoveStackOut)
        {
            if (!execMoveStackOut)
            {
                var a = dmChipPos.DirToAngle(chipPos.whereFromMe(pos));
                if (!floor.CanMove(this, pos, a))
                {
                    moveTarget_ = null;
                    return;
                }

            }

            moveTarget_ = pos;
            this.isMoveStackOut = execMoveStackOut;

            if (chipPos != pos && !move.isFixed)
            {
                Vector3 gometoro = quest.map.ChipPos2World(pos);
                Quaternion rot = Quaternion.LookRotation(gometoro - transform.position);
                this.targetAngle_ = rot.eulerAngles.y;
            }
        }
        /// <summary>
        /// Rotates rotateTransform_, which is the model child for square multi-chip units, and
        /// records the angle.
        /// </summary>
        private void TurnToSub(float angle)
		{
			Quaternion targetRot = Quaternion.Euler(new Vector3(0, angle, 0));
			rotateTransform_.rotation = targetRot;
			angle_ = angle;
		}

		/// <summary>
		/// Advances turning, then walking. It returns true while the unit is busy, so the caller
		/// waits, and false when there is no target or the cell has been reached this frame.
		/// </summary>
		private bool ExecWalk()
		{
			if (targetAngle_ != angle_)
			{
				// The turn rate is 450 degrees per second divided by chipMax; chipMax 4 gives
				// 112.5.
				var speed = AngleSpeed / spec.chipMax;
				var L = quest.deltaTime * speed;
				var ml = targetAngle_ - angle_;
				while (ml > 180) ml -= 360;
				while (ml <= -180) ml += 360;
				if (ml >= 0)
				{
					if (ml <= L)
					{
						TurnToSub(targetAngle_);
					}
					else
					{
						TurnToSub(angle + L);
						return true;
					}
				}
				else
				{
					if (-ml <= L)
					{
						TurnToSub(targetAngle_);
					}
					else
					{
						TurnToSub(angle - L);
						return true;
					}
				}
			}

			if (!(moveTarget_.HasValue))
				return false;

			// The cell became blocked after the step was planned. A breakable obstacle there
			// becomes the attack target; anything else drops back to move mode.
			if (!floor.CanMove(this, moveTarget.Value) && !isMoveStackOut)
			{
                if (attackData.canBrokenObstacle)
                {
                    dmQuestChara chara = floor.charamap(moveTarget.Value);
                    if (chara != null && chara.spec.type == dmElementData.ElementType.Obstacle && chara.spec.canBroken)
                    {
                        SetAttackTarget(chara);
                        return true;
                    }
                }
                SetMoveMode(0);
				return true;
			}
			
			float step = quest.deltaTime * move.speed;
			Vector3 targetPos = quest.map.ChipPos2World(moveTarget_.Value);
			Vector3 targetVec = targetPos - transform.position;
			float targetLen = targetVec.magnitude;

			if (step == 0)
			{
				SetAnimState(AnimState.Idle);
			}
			else if (step < targetLen)	// 距離があるなら移動
			{
				SetAnimState(AnimState.Walk);
				targetVec /= targetLen;
				targetVec *= step;
				walkDistance = targetLen - step;
				transform.position += targetVec;
				// Within half a cell, nextPos_ already switches, so the unit occupies the target
				// cell before it fully arrives.
				if (targetLen < 0.5)
				{
					nextPos_ = moveTarget_.Value;
				}
			}
			else
			{
				// Arrival snaps to the cell centre, clears the step and stack-out state, and
				// counts a moved cell for the MoveDistance trigger.
				transform.position = targetPos;
				nextPos_ = moveTarget_.Value;

				moveTarget_ = null;

				confuseAttack_ = false;
				isMoveStackOut = false;
				walkDistance = 0;

				if (targetLen > 0)
				{
                    quest.ChangeAddTriggerCond(dmTrigger.MoveDistance, side, baseElementNo, spec.tags, objectNo, 0, null, 1);
				}

				return false;
			}
			return true;
		}

		/// <summary>
		/// force makes ExecMove go to the point before every other decision except walking,
		/// transporters, stuck escape and confusion.
		/// </summary>
		public void SetupPrimaryTarget(dmChipPos pos, bool force)
		{
			primaryTarget = pos;
			forcePrimaryTarget = force;
		}

		public void ResetPrimaryTarget()
		{
			primaryTarget = null;
			forcePrimaryTarget = false;
		}


		public bool HasPrimaryTarget { get { return primaryTarget.HasValue; } }

		public dmChipPos PrimaryTarget { get { return HasPrimaryTarget ? primaryTarget.Value : dmChipPos.zero; } }

		/// <summary>
		/// Checks whether the unit can attack from where it stands. The locked target wins when it
		/// is attackable. Otherwise the best-ordered attackable candidate becomes the new target,
		/// while the lock on a first-priority target or the guide stone rules out the others.
		/// </summary>
		private bool CheckAttackableEnemyAtNowPosition()
		{
			var isheal = targetIsFriend();
			dmQuestChara candidate = null;
			foreach (var target in floor.charas.Where(x =>
				x.objectNo != objectNo &&
				x.spec.type != dmElementData.ElementType.Obstacle &&
				IsTarget(this, x, isheal) &&
				Distance(this, x) <= spec.detectRange)
				.OrderBy(x => TargetOrder(this, x)))
			{
				var isAttackTarget = target.objectNo == attackTargetNo;
				var exceptFirst = attackFirstTarget_ && !spec.isContainFirstTarget(target.spec);
				var exceptGuideStone = attackGuideStoneTarget_ && floor.guideStone != null && floor.guideStone.objNo != target.objectNo;

				if (!isAttackTarget && exceptFirst)
					continue;

				if (!isAttackTarget && exceptGuideStone)
					continue;

				if (floor.CanAttack(this, attackData, target))
				{
					if (isAttackTarget)
						return true;

					if (!exceptFirst && !exceptGuideStone && candidate == null)
						candidate = target;
				}
			}

			if (candidate != null)
			{
				SetAttackTarget(candidate);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Attack-mode frame: validate the target, finish any walk, attack when possible and the
		/// period has elapsed, otherwise find and walk to the cheapest cell from which the target
		/// can be hit. Targets that cannot be reached are given up after ATTACK_WAIT_ENDURE_TIME.
		/// </summary>
		private void ExecAttack()
		{
			if (attackTargetNo_ == 0)
			{
				dmDebug.Log("attackTargetNo is zero");
				SetMoveMode(0);
				return;
			}

			// 歩行中なら歩行終了を優先
			if (ExecWalk())
				return;

			if (spec.type != dmElementData.ElementType.Gimmick || !spec.canStack)
			{
				// 移動できないなら止まる
				if (!isMoveStackOut && !floor.CanMove(this, chipPos, angle))
				{
					SetMoveMode(0);
					return;
				}
			}

			var exceptTargetAttack = CheckAttackableEnemyAtNowPosition();

			// 攻撃可能なら攻撃
			attackTarget_ = quest.charaByObjNo(attackTargetNo_);

			// ターゲットが居ない
			if (attackTarget_ == null)
			{
				dmDebug.Log("attackTargetNo not found:" + attackTargetNo_.ToString());
				SetMoveMode(0);
				return;
			}

			// ターゲットが他のフロアに居る
			if (chipPos.y != attackTarget_.chipPos.y || Distance(this, attackTarget_) > spec.detectRange)
			{
				// A target on another floor or beyond detect range is dropped.
				dmDebug.Log("attackTarget is other floor:" + attackTarget_.ToString());
				SetMoveMode(0);
				return;
			}

			if (exceptTargetAttack || floor.CanAttack(this, attackData, attackTarget_))
			{
				// 攻撃可能タイミングでないなら待機
				if (this.attackDisable_ || this.attackingWaitTime_ < this.attackData.period)
				{
                    // While waiting for the period, the unit keeps turning toward the target
                    // unless an action or attack is playing.
                    if (!isActionPlaying && !isAttackPlaying)
                        TurnTo(this.attackTarget_);
                    SetAnimState(AnimState.Idle);
					return;
				}
				else
				{
					// 攻撃対象を目の前にする
					if (!TurnTo(attackTarget_))
					{
						SetAnimState(AnimState.Idle);
						return;
					}
				}

				// A clone, so passive skills can change this attack's data without touching
				// attackData_.
				var data = (dmAttackData)attackData_.Clone();
				data = AwakePassiveSkillAttack(data);

				attackCoroutine = StartCoroutine(RunAttackAction(data));
			}
			else
			{
				// The target is walking, and it will be in range from here once it arrives, so the
				// unit waits.
				if (attackTarget_.moveTarget != null && floor.CanAttack(this, attackData, attackTarget_, true))
				{
					SetAnimState(AnimState.Idle);
					return;
				}

				if (spec.type == dmElementData.ElementType.Monster && InHoldingArea && floor.guideStone == null)
				{
					SetMoveMode(0);
					return;
				}

				if (spec.ai == dmElementData.AI.Defence && floor.guideStone == null)
				{
					SetAnimState(AnimState.Idle);
					return;
				}

				if (spec.move.speed == 0 && !canMove)
				{
					SetMoveMode(0);
					return;
				}

				// 移動できないなら攻撃を待つ
				if (!canMove)
				{
					SetAnimState(AnimState.Idle);
					return;
				}

				// 混乱中なら移動モードに変更
				if (confuse)
				{
					SetMoveMode(0);
					return;
				}

				// ターゲットに攻撃可能なキャラポジションを列挙する
				dmChipPos dest = chipPos;
				// -1 means no attack cell found yet. Route weights replace it only when they are
				// lower.
				int weightmin = -1;
                int myX = chipPos.x;
				foreach (var ability in attackData.abilities)
				{
                    HashSet<dmChipPos> posList;

                    switch(spec.ai)
                    {
                        case dmElementData.AI.MidFielder:
                        case dmElementData.AI.MidFielderHeal:
                            if (quest.InFrontFloor(this))
                            {
                                posList = floor.ListupAttackablePosition(quest, move, attackTarget_, ability);
                                int v, l;
                                var frontman = this.findFrontman(out v, out l);
                                if (frontman != null && posList != null)
                                {
                                    // Mid-fielders on the front floor keep only cells in their own
                                    // column or not ahead of the frontman.
                                    var e = posList.Where(pos =>
                                        pos.x == myX || !this.IsFront(frontman.chipPos, pos)
                                    );
                                    posList = new HashSet<dmChipPos>(e);
                                }
                            }
                            else
                                posList = floor.ListupAttackablePosition(quest, move, attackTarget_, ability);
                            break;

                        default:
                            posList = floor.ListupAttackablePosition(quest, move, attackTarget_, ability);
                            break;
                    }

					if (posList != null)
					{
						// 各ポジションに対して、今いるキャラから攻撃対象に対して、何手で殴れるかをルートガードルーチンで検索する
						foreach (var att in posList)
						{
							if (!floor.CanMove(this, att, attackData.canBrokenObstacle))
								continue;
							
							int weight = 0;
							// weight is -1 when the cell cannot be reached.
							dmChipPos route = floor.CalcRoute(out weight, quest, dmFloor.RouteMode.CharaStack, objectNo, side, spec.intelligent, move.isPhantom, move.isFlight, move.isTransporter, attackData.canBrokenObstacle, spec.canStack, spec.chipSize, chipPos, att, attackTargetNo);

							// 道筋を発見した
							if (weight != -1)
							{
								// 今発見した道筋が最も早く攻撃ができるなら
								// 道を採用する
								if (weightmin == -1 || weightmin > weight)
								{
									dest = route;
									weightmin = weight;
								}
							}
						}
					}
				}


				// 攻撃できる位置が無かったら移動をあきらめる
				if (weightmin == -1)
				{
					// 一定時間待っても見つからなければターゲットを除外する
					if (lastAttackWaitTime_ == 0)
					{
						lastAttackWaitTime_ = quest.lap + ATTACK_WAIT_ENDURE_TIME;
					}
					else if (quest.lap > lastAttackWaitTime_)
					{
						Debug.Log("Can Not Move For Attack");
						// Passing the target's number makes IsTarget skip it. SetMoveMode ignores
						// it when it is the only target in range.
						SetMoveMode(attackTargetNo);
					}
					return;
				}

				// 攻撃目標には壁がいた
				if (attackData.canBrokenObstacle)
				{
					bool found = false;
					MakeChipSizeList(dest, spec.chipSize, spec.chipMax, this.angle, (x, y, z) =>
					{
						if (inChipSize(x, z))
							return;

						for (var f = floor.charamap(x, z); f != null; f = f.nextchara(dest))
						{
							if (f.spec.type != dmElementData.ElementType.Obstacle)
								continue;

							if (move.isPhantom || (move.isFlight && f.spec.style == dmElementData.Style.Stationary))
								continue;

							SetAttackTarget(f);
							found = true;
							break;
						}
					});
					if (found)
						return;
				}

                // 目的地に向かってスタート
                SetMoveTargetAndAngleRow(dest, false);
                // The first walking step is taken in the same frame.
                ExecWalk();
			}
		}

		/// <summary>
		/// True when any unit in a chain of a cell the unit covers has a holding division equal to
		/// this unit's division.
		/// </summary>
		public bool InHoldingArea
		{
            get
            {
                if (charamapLarge_ == null)
                {
                    for (var friend = floor.charamap(chipPos); friend != null; friend = friend.nextchara(chipPos))
                    {
                        var div = friend.spec.holding;
                        if (div == spec.division && div != null)
                            return true;
                    }
                    return false;
                }
                else
                {
                    bool found = false;
                    ChipSizeList((x,y,z)=>
                    {
                            if (found)
                                return;

                            for (var friend = floor.charamap(x, z); friend != null; friend = friend.nextchara(x,z))
                            {
                                var div = friend.spec.holding;
                                if (div == spec.division && div != null)
                                {
                                    found = true;
                                    break;
                                }
                            }
                    });
                    return found;
                }
			}
		}

		/// <summary>
		/// Returns to move mode and clears target, route memory and the current step. An exclusion
		/// request is dropped when at most one target unit is in range; for example, with one enemy
		/// nearby the unit keeps being allowed to choose it.
		/// </summary>
		public void SetMoveMode(int exceptTargetNo)
		{
			// ターゲット除外抑制
			if (exceptTargetNo > 0 && floor.CountTargetChara(quest, chipPos, (int)(spec.detectRange), GetTargetSide(side)) <= 1)
				exceptTargetNo = 0;

			SetAnimState(AnimState.Idle);
			actmove_ = ActMode.Move;
			attackTarget_ = null;
			attackTargetNo_ = 0;
			exceptTargetNo_ = exceptTargetNo;
			isMoveStackOut = false;
			moveTarget_ = null;
			missRoute = null;
			succRoute = dmChipPos.zero;
		}

		/// <summary>
		/// Switches to attack mode on target. It clears the walk, route memory, any exclusion and
		/// the give-up timer, and records whether the target is a first-priority type or the
		/// floor's guide stone.
		/// </summary>
		public void SetAttackTarget(dmQuestChara target)
		{
			attackTarget_ = target;
			attackTargetNo_ = target.objectNo;
			attackFirstTarget_ = spec.isContainFirstTarget(target.spec);
			attackGuideStoneTarget_ = floor != null && floor.guideStone != null && floor.guideStone.objNo == target.objectNo;
			lastAttackWaitTime_ = 0;
			exceptTargetNo_ = 0;
			moveTarget_ = null;
			missRoute = null;
			succRoute = dmChipPos.zero;
			actmove_ = ActMode.Attack;
		}

		/// <summary>
		/// Stops the cutscene and attack coroutine. FinishAttack runs when a coroutine was active,
		/// so the action counter stays balanced. Ends in move mode and returns whether an attack
		/// was interrupted.
		/// </summary>
		public bool CancelAttack()
		{
            attackingWaitResumeTime_ = 0;

            if (attackCutscene_ != null && attackCutscenePlaying_)
			{
                attackCutscene_.Stop();
                attackCutscenePlaying_ = false;
			}

			var ret = false;
			if (attackCoroutine != null)
			{
				StopCoroutine(attackCoroutine);
				FinishAttack(); //対称性考慮
				ret = true;
			}

			SetMoveMode(0);

			return ret;
		}

		/// <summary>
		/// After a resurrection, SetDamage ignores hits for ResurrectEffectTime seconds of quest
		/// time.
		/// </summary>
		const float ResurrectEffectTime = 2;
		[SerializeField ]int resurrectHp_ = 0;
		float resurrectTime_ = 0;

		/// <summary>
		/// Resets the period timer. It sets the resume time to the cutscene length when there is a
		/// cutscene, or to the attack speed otherwise, and the period timer stays paused until
		/// then.
		/// </summary>
		private void StartAttack(dmAttackData data)
		{
            attackingWaitTime_ = 0;
			StartAction("attack");
            if (attackCutscene_ != null)
                attackingWaitResumeTime_ = quest.questLap + (float)attackCutscene_.duration; 
            else
                attackingWaitResumeTime_ = quest.questLap + data.speed;
		}

		/// <summary>
		/// Ends an attack. Healing, confused, guide-stone and stack-out attacks return to move
		/// mode. A successful attack counts toward triggers and buffs, and the "attackafter"
		/// trigger fires when the animator has it. The attack action is then released.
		/// </summary>
		private void FinishAttack(bool success = false)
		{
			if (attackData != null && attackData.isHealing)
			{
				SetMoveMode(0);
			}
            else if (confuse)
				SetMoveMode(0);
			else if (floor.guideStone != null)
                SetMoveMode(0);
			if (isMoveStackOut)
				SetMoveMode(0);

			if (success)
			{
                quest.ChangeAddTriggerCond(dmTrigger.AtkCount, side, baseElementNo, spec.tags, objectNo, 0, null, 1);
				quest.ChangeAddTriggerCond(dmQuest.GetDivisionTrigger(spec.division, dmTrigger.AtkCountVoid), side, baseElementNo, spec.tags, objectNo, 0, null, 1);

				
				buffs.SetAttackCountUp();
			}

            if (attackCoroutine != null)
            {
                if (!success)
                {
                    StopCoroutine(attackCoroutine);
                    attackCutscenePlaying_ = false;
                }
            }

            attackCoroutine = null;

			if (hasAttackAfter_)
			{
				var animator = model.GetComponent<Animator>();
				animator.SetTrigger("attackafter");
			}

			FinishAction("attack");
		}

		/// <summary>
		/// Makes the next attack available at once by filling the period timer.
		/// </summary>
		public void SetCanAttackWaitTime()
		{
			if (attackData != null)
				attackingWaitTime_ = attackData.period;
		}

		public void ResetAttackWaitTime()
		{
			attackingWaitTime_ = 0;
		}

		/// <summary>
		/// SetNotCountAttackWait and SetCanCountAttackWait must be paired. The period timer only
		/// grows while the count is zero.
		/// </summary>
		public void SetCanCountAttackWait()
		{
			attackingWaitFlag_--;
		}

		public void SetNotCountAttackWait()
		{
			attackingWaitFlag_++;
		}

        /// <summary>
        /// Plays this unit's clip for the voice type when the character has voice data and a clip
        /// exists.
        /// </summary>
        public void PlayVoice(dmVoiceData.Type voicetype)
        {
            if (this.voice == null)
                return;

		    var clip = this.voice.GetAudioClip(voicetype, this.spec.type, chara.maten);
            if (clip)
			    quest.PlayVoice(objectNo, clip);
		}

		/// <summary>
		/// Attack timeline: the hit lands after data.speed seconds of lap. The coroutine ends after
		/// the longer of that time and the cutscene duration, then fires end events and
		/// FinishAttack(true). Disabled attacks wait out the same time without hitting.
		/// </summary>
		private IEnumerator RunAttackAction(dmAttackData data)
		{
			foreach (var e in attackStartEventList)
				e(this, data);

			StartAttack(data);

			// A voice plays on about 80% of attacks.
			if (UnityEngine.Random.Range(0.0f, 1f) < 0.8f)
				PlayVoice(dmVoiceData.Type.Attack);

			var lastTime =  quest.lap + data.speed;
            var attackEndTime = lastTime;

            attackCutscenePlaying_ = attackCutscene_ != null && visible;
            if (attackCutscenePlaying_)
            {
                attackCutscene_.initialTime = 0;
                attackCutscene_.Play(attackCutscene_.playableAsset, DirectorWrapMode.Hold);

                // The quest stops the cutscene after its duration, unless something cleared the
                // playing flag first.
                quest.RegistActionDelay(() =>
                {
                    if (attackCutscenePlaying_)
                    {
                        attackCutscenePlaying_ = false;
                        attackCutscene_.Stop();
                    }
                }, (float)attackCutscene_.duration);

                var endtime = quest.lap + (float)attackCutscene_.duration;
                if (attackEndTime < endtime)
                    attackEndTime = endtime;
            }

			while (quest.lap < lastTime)
				yield return null;

			//無効モーションならヒットしない
			if (attackDisable_)
			{
				// Waits out the full animation so a disabled attack still takes its normal time.
				while (quest.lap < attackEndTime)
					yield return null;

				foreach (var e in attackEndEventList)
					e(this, data);

				FinishAttack(true);
				yield break;
			}
			
			// The hit is rolled against data.ratio; a ratio of 1 or more always hits. Each ability
			// is then applied at power 100.
			if (data.ratio >= 1f || UnityEngine.Random.Range(0f, 1f) <= data.ratio)
			{
				foreach (dmAbilityData ability in data.abilities)
				{
					quest.AwakeAbility(ability, chara.level, 100, attackPos, angle, attackData.hiteffect, null, this, attackCharaEventList, null);
					foreach (var e in attackAbilityEventList)
						e(this, ability);

				}
			}
			else
			{
				dmDebug.Log("attack data ratio...\n" + this.ToString() + "\n" + buffs.ToString() + "\n" + data.Dump());
			}
				
            if (visible && data.seClip != null)
            	quest.se.PlayAttack(data.seClip);

            while (quest.lap < attackEndTime)
				yield return null;

			foreach (var e in attackEndEventList)
				e(this, data);

			FinishAttack(true);
		}
		/// <summary>
		/// These lists are never cleared here, so each added callback stays for the unit's
		/// lifetime.
		/// </summary>
		public void AddAwakeAbilityCharaEvent(AwakeAbilityCharaEvent ev)
		{
			attackCharaEventList.Add(ev);
		}
		public void AddAwakeAbilityEvent(AwakeAbilityEvent ev)
		{
			attackAbilityEventList.Add(ev);
		}
		public void AddAttackStartEvent(AttackEvent ev)
		{
			attackStartEventList.Add(ev);
		}
		public void AddAttackEndEvent(AttackEvent ev)
		{
			attackEndEventList.Add(ev);
		}
		/// <summary>
		/// The name is not stored; only the count changes. Every StartAction needs exactly one
		/// FinishAction or the AI stays blocked.
		/// </summary>
		public void StartAction(string actname)
		{
			actionCounter_++;
		}

		public void FinishAction(string actname)
		{
			actionCounter_--;

			// Applies a cutscene change that SetupAttackCutscene deferred, once every action has
			// ended.
			if (actionCounter_ == 0 && attackCutsceneNameChange_)
				ChangeAttackCutscene();
		}

		private bool GetActionPlaying()
		{
			return actionCounter_ > 0;
		}

		private bool GetAttackPlaying()
		{
			return attackCoroutine != null || attackCutscenePlaying_;
		}

		/// <summary>
		/// Relative cells covered by the attack abilities at all four angles, used to work back
		/// from a target cell to cells the unit could attack from.
		/// </summary>
		private HashSet<dmChipPos> attackTargetChips()
		{
			var chips = new HashSet<dmChipPos>();
			foreach (var ability in attackData.abilities)
			{
				foreach (float angle in dmFloor.ANGLES)
				{
					chips.UnionWith(ability.ListupRange(angle));
				}
			}
			return chips;
		}

		/// <summary>
		/// True when some cell from which this unit could hit target is in the field and reachable
		/// by route, or is the unit's own cell, and passes the scout filter.
		/// </summary>
		public bool HasAttackableRoute(dmQuestChara target)
		{
			if (floor == null)
				return false;

            bool hit = false;
            floor.CalcRoute(quest_, dmFloor.RouteMode.CharaStack, objectNo, side, spec.intelligent, move.isPhantom, move.isFlight, move.isTransporter, attackData.canBrokenObstacle, spec.canStack, spec.chipSize, chipPos,
                (int[,] weightmap) =>
                {
                    foreach (var targetpos in attackTargetChips())
                    {
                        var candidateX = target.chipPos.x - targetpos.x;
                        var candidateZ = target.chipPos.z - targetpos.z;

                        if (!floor.InGameField(candidateX, candidateZ))
                            continue;

                        if (candidateX != chipPos.x || candidateZ != chipPos.z)
                        {
                            // Cells other than the unit's own whose route weight equals either of
                            // these two values are skipped.
                            if (weightmap[candidateX, candidateZ] == 9999999 || weightmap[candidateX, candidateZ] == -1)
                                continue;
                        }

                        if (scoutenemy_filter_ != null)
                        {
                            if (!scoutenemy_filter_(this, target, candidateX, candidateZ))
                            {
                                continue;
                            }
                        }

                        hit = true;
                        break;
                    }
                });
            return hit;
		}

		/// <summary>
		/// Floor-wide attackers take the first in-range target. Others order targets by TargetOrder
		/// using route weights and return the first with a reachable attack cell.
		/// </summary>
		private dmQuestChara ScoutEnemy()
		{
			if (floor == null)
				return null;

			if (attackData.isFloorRange)
			{
				var targetside = targetIsFriend();
				var charas = floor.charas.Where(x =>
						x.objectNo != objectNo &&
						x.spec.type != dmElementData.ElementType.Obstacle &&
						IsTarget(this, x, targetside) &&
						Distance(this, x) <= spec.detectRange);

				foreach (var ch in charas)
				{
					if (ch == null)
						continue;

					return ch;
				}
				return null;
			}
			else
			{
				var targets = attackTargetChips();
				var isheal = targetIsFriend();
                dmQuestChara achara = null;
				var tmplist = floor.charas.Where(x =>
						x.objectNo != objectNo &&
						x.spec.type != dmElementData.ElementType.Obstacle &&
						IsTarget(this, x, isheal) &&
						Distance(this, x) <= spec.detectRange);

				if (tmplist.Count() == 0)
					return null;

                // The callback receives this unit's route weight map, so TargetOrder can use true
                // path distance.
                floor.CalcRoute(quest_, dmFloor.RouteMode.CharaStack, objectNo, side, spec.intelligent, move.isPhantom, move.isFlight, move.isTransporter, attackData.canBrokenObstacle, spec.canStack, spec.chipSize, chipPos,
                (int[,] weightmap) =>
                {
                    tmplist = tmplist.OrderBy(x => TargetOrder(this, x, weightmap));
                    foreach (var enemy in tmplist)
                    {
                        enemy.ChipSizeList((x, y, z) =>
                        {
                            if (achara != null)
                                return;

                            if (ScoutEnemyWithAttackablePosition(weightmap, targets, enemy, x, y, z))
                                achara = enemy;
                        });
                        if (achara != null)
                            break;
                    }
                });
				return achara;
			}
		}

		/// <summary>
		/// The candidate cell is the enemy cell minus each attack offset. For an enemy at (5, 3)
		/// and offset (1, 0), the unit would attack from (4, 3).
		/// </summary>
		private bool ScoutEnemyWithAttackablePosition(int[,] weightmap, IEnumerable<dmChipPos> targets, dmQuestChara enemy, int xx, int yy, int zz)
		{
			foreach (var targetpos in targets)
			{
				var candidateX = xx - targetpos.x;
				var candidateZ = zz - targetpos.z;

				if (!floor.InGameField(candidateX, candidateZ))
					continue;

				if (candidateX != chipPos.x || candidateZ != chipPos.z)
				{
					if (weightmap[candidateX, candidateZ] == 9999999 || weightmap[candidateX, candidateZ] == -1)
						continue;
				}

				if (scoutenemy_filter_ != null)
				{
					if (!scoutenemy_filter_(this, enemy, candidateX, candidateZ))
					{
						continue;
					}
				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the nearest holding-area unit for this division within detect range whose cell
		/// has a usable route weight.
		/// </summary>
		public dmQuestChara ScoutHolding()
		{
			dmQuestChara chara = null;
			var tmplist = floor.charas.Where(x =>
			{
				var holdtype = x.spec.holding;
				return holdtype == spec.division &&
				holdtype != null && Distance(this, x) <= spec.detectRange;
			})
			.OrderBy(x => TargetOrder(this, x));

			if (tmplist.Count() == 0)
				return null;

			floor.CalcRoute(quest_, dmFloor.RouteMode.CharaThrough, objectNo, side, spec.intelligent, move.isPhantom, move.isFlight, move.isTransporter, attackData.canBrokenObstacle, spec.canStack, spec.chipSize, chipPos,
			(int[,] weightmap) =>
			{
				foreach (var tgt in tmplist)
				{
					if (weightmap[tgt.chipPos.x, tgt.chipPos.z] != 9999999 &&
						weightmap[tgt.chipPos.x, tgt.chipPos.z] != -1)
					{
						chara = tgt;
						break;
					}
				}
			}, tmplist);
			return chara;
		}

		/// <summary>
		/// Only the first ability decides. Healing means Heal. AddBuff means Buff or Debuff from
		/// the first listed buff. DelBuff on a debuff type means Buff, since removing a debuff
		/// helps. Anything else means Damage.
		/// </summary>
		public AttackType targetIsFriend()
		{
			if (this.attackData != null && this.attackData.abilities.Count > 0)
			{
				var ability = this.attackData.abilities[0];

				if (ability.isHealing)
					return AttackType.Heal;

				if (ability.type == dmAbilityData.Type.AddBuff)
				{
					foreach (int buffNo in ability.addbuffset)
					{
						dmBuffData temp = dmBuffDataSet.Get().Find(buffNo);
						return temp.buff ? AttackType.Buff : AttackType.Debuff;
					}
				}
				else if (ability.type == dmAbilityData.Type.DelBuff)
				{
					foreach (dmBuffData.Type buffType in ability.delbuffset)
					{
						return dmBuffData.IsDebuffType(buffType) ? AttackType.Buff : AttackType.Debuff;
					}
				}
			}

			return AttackType.Damage;
		}

		/// <summary>
		/// The ability side that the normal attack aims at: the opposing side for damage and
		/// debuffs, this unit's own side for heals and buffs. The mapping flips for enemies.
		/// </summary>
		public dmAbilityData.Side attackTargetSide
		{
			get
			{
				var friendSide = dmAbilityData.Side.Friend;
				var enemySide = dmAbilityData.Side.Enemy;

				if (side == ENEMY_SIDE)
				{
					friendSide = dmAbilityData.Side.Enemy;
					enemySide = dmAbilityData.Side.Friend;
				}

				switch (targetIsFriend())
				{
					case AttackType.Damage:
						return enemySide;
					case AttackType.Heal:
						return friendSide;
					case AttackType.Debuff:
						return enemySide;
					case AttackType.Buff:
						return friendSide;
				}
				return enemySide;
			}
		}

        /// <summary>
        /// Lower scores sort first. A hated target subtracts a million. First-priority targets
        /// score only the lock value. Healers sort by HP percentage. With route weights the score
        /// is the weight, or distance plus 5 when unreachable. Without them it is distance times
        /// 1000 plus weighted offsets; for a distance of 2 and an offset of (2, 1), 2000 + 20 + 1 =
        /// 2021.
        /// </summary>
        public static float TargetOrder(dmQuestChara atk, dmQuestChara def, int[,] weightmap = null)
		{
			float lock_ = 0;
			if (def.hate >= 1)
			{
				// hate 1 or more always locks. A value between 0 and 1 locks with that probability
				// on each sort.
				lock_ = TargetLockOrder;
			}
			else if (def.hate > 0 && UnityEngine.Random.Range(0f, 1f) <= def.hate)
			{
				lock_ = TargetLockOrder;
			}

			if (atk.spec.isContainFirstTarget(def.spec))
				return lock_;

            // 回復は被ダメージ比率順とする
			if (atk.spec.ai == dmElementData.AI.LongRangeHeal || atk.spec.ai == dmElementData.AI.MidFielderHeal)
                return def.hp * 100.0f / def.maxHp;

            // 経路探索済みなら、距離順とし、同距離なら左下順とする
            if (weightmap != null && def.floor.InGameField(def.chipPos))
            {
                var weight = weightmap[def.chipPos.x, def.chipPos.z];
                return weight == -1 ? (Distance(atk.chipPos, def.chipPos) + 5 + lock_) : (weight + lock_);
            }

            {
                var dist = Distance(atk, def);
                var diff = def.chipPos - atk.chipPos;
                if (diff.x == 0)
                    return dist * 1000 + System.Math.Abs(diff.z);
                else if (diff.z == 0)
					return dist * 1000 + System.Math.Abs(diff.x) * SKILLGAUGE_INCREASE_KILL + lock_;
                else
					return dist * 1000 + System.Math.Abs(diff.x) * SKILLGAUGE_INCREASE_KILL + System.Math.Abs(diff.z) + lock_;
            }
        }

        /// <summary>
        /// True if any ability can target the unit; a null list targets nothing.
        /// </summary>
        public static bool IsTarget(dmQuestChara attacker, IEnumerable<dmAbilityData> abilities, dmQuestChara target, bool useContainTags)
		{
			if (abilities == null)
				return false;

			foreach (dmAbilityData ability in abilities)
			{
				if (IsTarget(ability, target, useContainTags))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The tag filter applies only when useContainTags is set. The side check always applies.
		/// </summary>
		public static bool IsTarget(dmAbilityData ability, dmQuestChara target, bool useContainTags)
		{
			if (ability == null)
				return false;

			if (useContainTags && !ability.isContainTags(target.baseElementNo, target.spec.division, target.spec.tags))
				return false;

			if (!ability.isTargetSide(target))
				return false;

			return true;
		}

		public int gimmickThroughCost()
		{
			return GimmickThroughCost(spec.intelligent);
		}

		public static int GimmickThroughCost(dmElementData.Intelligent intelligent)
		{
			return GIMMICK_THROUGH_COST[(int)intelligent];
		}

		/// <summary>
		/// Refuses the excluded target and units that cannot be broken, then applies the side rule
		/// for the effect kind. Heals only pick wounded allies.
		/// </summary>
		public static bool IsTarget(dmQuestChara c1, dmQuestChara c2, AttackType type)
		{
			if (c1.exceptTargetNo_ == c2.objectNo)
				return false;

			if (!c2.spec.canBroken)
				return false;

			switch (type)
			{
				case AttackType.Damage:
					return c1.side != c2.side;
				case AttackType.Heal:
					return c1.side == c2.side && c2.hp < c2.maxHp;
				case AttackType.Buff:
					return c1.side == c2.side;
				case AttackType.Debuff:
					return c1.side != c2.side;
			}
			return false;
		}

		/// <summary>
		/// For single-cell units this is the larger axis gap, so (2, 3) and (5, 4) are 3 apart.
		/// Multi-cell units are 0 apart when their ranges overlap on either axis, otherwise the
		/// smaller gap. Spans x 0–1, z 0–1 and x 4–5, z 3–4 give min(3, 2) = 2.
		/// </summary>
		public static int Distance(dmQuestChara c1, dmQuestChara c2)
		{
			if (c1.spec.chipMax == 1 && c2.spec.chipMax == 1)
				return System.Math.Max(System.Math.Abs(c1.chipPos.x - c2.chipPos.x), System.Math.Abs(c1.chipPos.z - c2.chipPos.z));

			var d1 = new DistItem();
			var d2 = new DistItem();
			c1.ChipSizeList(d1.Update);
			c2.ChipSizeList(d2.Update);

			bool overlapX = !(d1.maxX < d2.minX || d1.minX > d2.maxX);
			bool overlapZ = !(d1.maxZ < d2.minZ || d1.minZ > d2.maxZ);
			if (overlapX || overlapZ)
				return 0;

			int dx = d1.maxX >= d2.minX ? d1.minX - d2.maxX : d2.minX - d1.maxX;
			int dz = d1.maxZ >= d2.minZ ? d1.minZ - d2.maxZ : d2.minZ - d1.maxZ;
			return System.Math.Min(dx, dz);
		}

		public static int Distance(dmChipPos c1, dmChipPos c2)
		{
			return System.Math.Max(System.Math.Abs(c1.x - c2.x), System.Math.Abs(c1.z - c2.z));
		}

		/// <summary>
		/// Bounding box of a unit's footprint, built by feeding Update every covered cell.
		/// </summary>
		private class DistItem
		{
			public int minX;
			public int minZ;
			public int maxX;
			public int maxZ;

			/// <summary>
			/// Bounds start empty (min at int.MaxValue, max at int.MinValue), and Update widens
			/// them with the cells it receives.
			/// </summary>
			public DistItem()
			{
				minX = minZ = int.MaxValue;
				maxX = maxZ = int.MinValue;
			}

			public void Update(int x, int y, int z)
			{
				if (minX > x) minX = x;
				if (maxX < x) maxX = x;
				if (minZ > z) minZ = z;
				if (maxZ < z) maxZ = z;
			}
		}

		/*
		 * ---------------------------------------------------------
		 * 
		 * アクティブスキル
		 * 
		 */ 
		public void AwakeActiveSkill()
		{
			// Only raises a request flag. ExecActiveSkill on the next frame checks the gauge and
			// targets before starting.
			if (activeSkill == null)
				return;

			if (activeSkillRoutine_ != null)
				return;

			if (seal)
				return;

			awakeActiveSkill_ = true;
		}

		/// <summary>
		/// Starts a requested skill when the gauge is full and a target exists. If any attack
		/// ability has a target, or no attack ability exists and any other ability has one, it
		/// starts. Otherwise the request is dropped. Friends suspend the quest and push the battle
		/// speed. The gauge resets and the action counter rises.
		/// </summary>
		public void ExecActiveSkill()
		{
			if (activeSkill == null)
				return;

			if (activeSkillRoutine_ != null)
				return;

			if (!awakeActiveSkill_)
				return;

			if (skillGauge < activeSkill.maxSkillGauge)
			{
				awakeActiveSkill_ = false;
				return;
			}

			bool hasTarget = false;
			bool? attackHit = null;
			foreach (var ability in activeSkill.abilities)
			{
				bool isAttack = ability.type == dmAbilityData.Type.Attack;
				if (floor.HasAttackTarget(quest, this, attackPos, angle, ability))
				{
					if (isAttack)
					{
						attackHit = true;
						break;
					}
					hasTarget = true;
				}
				else if (isAttack)
				{
					attackHit = false;
				}
			}

			// Attack abilities decide when present. attackHit stays null only when no ability is
			// an attack.
			if (attackHit.HasValue)
			{
				// 攻撃対象が居ない
				if (!attackHit.Value)
				{
					awakeActiveSkill_ = false;
					return;
				}
			}
			else if (!hasTarget)
			{
				awakeActiveSkill_ = false;
				return;
			}

			if (side == FRIEND_SIDE)
			{
				quest.SetSuspended(objectNo);
				quest.SetInteractive(false);
				quest.PushBattleSpeed();
			}

			lastSkillGaugeTime_ = quest.lap;
			runActiveSkillTime_ = quest.stateLap;
			awakeActiveSkill_ = false;
			skillGauge_ = 0;

			if (activeskillEffect_ != null)
			{
				quest.RemoveDaemonEffectForActiveSkill(activeskillEffect_);
				activeskillEffect_ = null;
			}

			StartAction("activeskill");
			activeSkillRoutine_ = StartCoroutine(RunActiveSkill());
		}

		/// <summary>
		/// Replaces the cutin's texture at the given cell index.
		/// </summary>
		private void SpriteStudioChangeMaterial(int cell, Script_SpriteStudio_Root sscroot, Texture2D texture)
		{
			sscroot.TextureChangeTableMaterial(cell, texture);
		}

		/// <summary>
		/// Friends show a cutin with the character and skill-name textures and wait for its
		/// animation. Enemies wait out a pause. Then voice, sound, world and person timelines run.
		/// The ability lands when the longest timeline ends, rolled against the skill's ratio.
		/// </summary>
		private IEnumerator RunActiveSkill()
		{
			if (side == FRIEND_SIDE)
			{
				// カットイン演出
				quest.hudCanvas.gameObject.SetActive(false);
				quest.FloorMoveForChara(this, false);

				Texture2D texture = null;
				yield return dmBundleManager.Get().LoadAsset<Texture2D>("chara/", chara.graphic_bundle_path("Nor"), chara.graphic_asset_path("Nor"), (t, r, m) => { texture = t; });

				Texture2D nametexture = null;
				yield return dmBundleManager.Get().LoadAsset<Texture2D>("model/", spec.bundle, "txt_skill_" + activeSkill.id, (t, r, m) => { nametexture = t; });

				quest.se.PlayActiveSkillCutin();

				var sscprefab = Instantiate<GameObject>(quest.activeSkillCutinEffectControl, quest.questEffect.transform);
				var sscctrl = sscprefab.GetComponent<Script_SpriteStudio_ControlPrefab>();
				var sscroot = sscctrl.GetComponentInChildren<Script_SpriteStudio_Root>();
				// The cutin root may appear a frame or more after instantiation, so the loop polls
				// for it.
				while (sscroot == null)
				{
					yield return null;
					sscroot = sscctrl.GetComponentInChildren<Script_SpriteStudio_Root>();
				}

				if (texture != null)
					SpriteStudioChangeMaterial(2, sscroot, texture);

				if (nametexture != null)
					SpriteStudioChangeMaterial(3, sscroot, nametexture);

				bool sscanimdone = false;
				// Returning false from the end callback is passed back to the cutin library. The
				// flag releases the wait.
				sscroot.FunctionPlayEnd = (root, control) =>
				{
					sscanimdone = true;
					return false;
				};
				sscroot.AnimationPlay(0, 1, -1, 0f, Script_SpriteStudio_Root.PlayStyle.NO_CHANGE, string.Empty, int.MinValue, string.Empty, int.MaxValue);

				while (!sscanimdone)
					yield return null;

				quest.hudCanvas.gameObject.SetActive(true);
			}
			else
			{
				while (pause)
					yield return null;
			}

			lastSkillGaugeTime_ = quest.lap;
			runActiveSkillTime_ = quest.questLap;

			PlayVoice(dmVoiceData.Type.Skill);

			if (activeSkill.seClip != null)
				dmSe.Instance.Play(activeSkill.seClip);

			// ワールド演出
			if (activeSkill.bundle != null && activeSkill.prefab != null)
			{
				var prefab = dmBundleManager.Get().GetPrefab("activeskill/", activeSkill.bundle, activeSkill.prefab);
				if (prefab != null)
				{
					var obj = Instantiate<GameObject>(prefab, Vector3.zero, Quaternion.identity);
					var skill = obj.GetComponent<dmActiveSkill>();
					activeSkillWorldPlayable_ = obj.GetComponent<PlayableDirector>();
					if (skill == null)
						skill = obj.AddComponent<dmActiveSkill>();

					if (skill != null && activeSkillWorldPlayable_ != null)
					{
						skill.Setup(quest, this);
						// The end time is extended to cover the world timeline.
						if (runActiveSkillTime_ < quest.questLap + activeSkillWorldPlayable_.duration)
							runActiveSkillTime_ = quest.questLap + (float)activeSkillWorldPlayable_.duration;

						dmDebug.Log("ACTIVESKILL WORLD TIMELINE PLAY => " + ToString() + ", now:" + quest.questLap.ToString() + ", end:" + runActiveSkillTime_.ToString() + ", duration:" + activeSkillWorldPlayable_.duration.ToString());
					}
					else
					{
						Debug.LogError("ACTIVE SKILL OBJECT BROKEN");
						DestroyImmediate(obj);
					}
				}
			}

			// キャラ演出
			if (child != null)
			{
				var person = child.transform.Find("activeskill");
				if (person != null)
				{
					activeSkillPersonPlayable_ = person.GetComponent<PlayableDirector>();
					if (activeSkillPersonPlayable_ != null)
					{
						activeSkillPersonPlayable_.gameObject.SetActive(true);
						activeSkillPersonPlayable_.initialTime = 0;
						activeSkillPersonPlayable_.Play(activeSkillPersonPlayable_.playableAsset, DirectorWrapMode.Hold);
						if (runActiveSkillTime_ < quest.questLap + activeSkillPersonPlayable_.duration)
							runActiveSkillTime_ = quest.questLap + (float)activeSkillPersonPlayable_.duration;

						dmDebug.Log("ACTIVESKILL PERSON TIMELINE PLAY => " + ToString() + ", now:" + quest.questLap.ToString() + ", end:" + runActiveSkillTime_.ToString() + ", duration:" + activeSkillPersonPlayable_.duration.ToString());
					}
				}
			}

			// Friends suspend the quest while waiting, so they wait in real seconds. Enemies poll
			// questLap, which stops during suspension.
			if (side == FRIEND_SIDE)
			{
				yield return new WaitForSeconds(runActiveSkillTime_ - quest.questLap);
			}
			else
			{
				while (quest.questLap < runActiveSkillTime_)
					yield return null;
			}

			dmDebug.Log("ACTIVESKILL PERSON TIMELINE END => " + ToString() + ", now:" + quest.questLap.ToString() + ", end:" + runActiveSkillTime_.ToString());

			if (activeSkill.ratio >= 1f || UnityEngine.Random.Range(0f, 1f) <= activeSkill.ratio)
			{
				foreach (var ability in activeSkill.abilities)
					quest.AwakeAbility(ability, activeSkill.level, 10, attackPos, angle, activeSkill.hiteffect, null, this, null, null);
			}

			activeSkillWorldPlayable_ = null;
			if (activeSkillPersonPlayable_ != null)
			{
				activeSkillPersonPlayable_.Stop();
				activeSkillPersonPlayable_.time = 0;
				activeSkillPersonPlayable_.initialTime = 0;
				activeSkillPersonPlayable_ = null;
			}

			// The routine is cleared before FinishActiveSkill, so that method does not stop the
			// coroutine that is calling it.
			activeSkillRoutine_ = null;
			FinishActiveSkill();
		}

		/// <summary>
		/// Cancels a running skill. It releases the action and, for friends, the suspension,
		/// without counting the skill, then clears the remaining effects.
		/// </summary>
		public void CancelActiveSkill()
		{
			if (runActiveSkillTime_ != 0)
			{
				dmDebug.Log("CancelActiveSkill:" + ToString());
				runActiveSkillTime_ = 0;
				SetAnimState(AnimState.Idle);
				FinishAction("activeskill");
				if (side == FRIEND_SIDE)
				{
					quest.SetResume();
					quest.SetInteractive(true);
					quest.PopBattleSpeed();
				}
			}
			FinishActiveSkill();
		}

		/// <summary>
		/// Clears effects, coroutine and person timeline. If a skill was still in progress, it
		/// releases the action, empties the gauge, counts the skill, and for friends resumes the
		/// quest and restores the battle speed.
		/// </summary>
		private void FinishActiveSkill()
		{
			if (activeskillEffect_ != null)
			{
				quest.RemoveDaemonEffectForActiveSkill(activeskillEffect_);
				activeskillEffect_ = null;
			}

			if (activeSkillRoutine_ != null)
			{
				StopCoroutine(activeSkillRoutine_);
				activeSkillRoutine_ = null;
			}

			activeSkillWorldPlayable_ = null;
			if (activeSkillPersonPlayable_ != null)
			{
				activeSkillPersonPlayable_.Stop();
				activeSkillPersonPlayable_.time = 0;
				activeSkillPersonPlayable_.initialTime = 0;
				activeSkillPersonPlayable_ = null;
			}

			if (runActiveSkillTime_ != 0)
			{
				dmDebug.Log("FinishActiveSkill:" + ToString());
				runActiveSkillTime_ = 0;
				SetAnimState(AnimState.Idle);
				FinishAction("activeskill");
				skillGauge = 0;
				quest.ChangeAddTriggerCond(dmTrigger.ActiveSkillCount, side, baseElementNo, spec.tags, objectNo, 0, null, 1);
				if (side == FRIEND_SIDE)
				{
					quest.SetResume();
					quest.SetInteractive(true);
					quest.PopBattleSpeed();
				}
			}
		}

		/*
		 * ---------------------------------------------------------
		 * 
		 * 回復・ダメージ
		 * 
		 */ 
		public void SetHeal(dmElementData.DivisionType div, float heal, dmQuestChara sourceChara)
		{
			// The heal is truncated to int, so 12.9 heals 12. AddHP clamps at maxHp, but the
			// triggers report the full amount.
			int value = (int)heal;
			dmDebug.Log("Heal:" + ToString() + " => " + value.ToString() + "(HP:" + hp.ToString() + "=>" + (hp + value).ToString() + ")" + (sourceChara != null ? " by " + sourceChara.ToString() : string.Empty));
			quest.DebugLog("Heal:" + charaName + "=>" + value.ToString() + "(HP:" + hp.ToString() + "=>" + (hp + value).ToString() + ")" + (sourceChara != null ? " by " + sourceChara.charaName : string.Empty));

			AddHP(value);
			dmDamageEffect.CreateHeal(this, value);

			int sourceElementNo = 0;
			HashSet<string> sourceTags = null;
			if (sourceChara != null)
			{
				sourceElementNo = sourceChara.baseElementNo;
				sourceTags = sourceChara.spec.tags;
			}

			quest.ChangeAddTriggerCond(dmTrigger.Heal, side, baseElementNo, spec.tags, objectNo, sourceElementNo, sourceTags, value);
			quest.ChangeAddTriggerCond(dmTrigger.HealCount, side, baseElementNo, spec.tags, objectNo, sourceElementNo, sourceTags, 1);
		}

		public bool SetDamage(dmElementData.DivisionType div, float damage, string source = null, dmQuestChara sourceChara = null)
		{
			// The gauge and last-damage time update even when the hit is ignored below.
			skillGauge += SKILLGAUGE_INCREASE_DAMAGED;
			lastDamageTime_ = quest.lap;

			// 復活直後は無敵
			if (resurrectTime_ != 0 && quest.time < resurrectTime_ + ResurrectEffectTime)
				return false;

			// The cast binds before negation, so damage is truncated first: 12.7 becomes -12.
			int value = (int)damage * -1;
			int beforeHp = hp;
			AddHP(value);
			dmDamageEffect.Create(this, (int)damage, dmDivisionData.CalcCoef(div, spec.division));

			int sourceElementNo = 0;
			HashSet<string> sourceTags = null;
			if (sourceChara != null)
			{
				sourceElementNo = sourceChara.baseElementNo;
				sourceTags = sourceChara.spec.tags;
			}

			damagedDivisions.Add(div);
			quest.ChangeMaxTriggerCond(dmTrigger.DefCountDivision, side, baseElementNo, spec.tags, objectNo, sourceElementNo, sourceTags, damagedDivisions.Count);
			quest.ChangeAddTriggerCond(dmTrigger.DefCount, side, baseElementNo, spec.tags, objectNo, sourceElementNo, sourceTags, 1);
			quest.ChangeAddTriggerCond(dmQuest.GetDivisionTrigger(div, dmTrigger.DefCountVoid), side, baseElementNo, spec.tags, objectNo, sourceElementNo, sourceTags, 1);

			if (sourceChara != null)
			{
				quest.ChangeMaxTriggerCond(dmTrigger.MaxDamage, sourceChara.side, sourceChara.baseElementNo, sourceChara.spec.tags, sourceChara.objectNo, baseElementNo, spec.tags, (int)damage);
				quest.ChangeAddTriggerCond(dmTrigger.Damage, sourceChara.side, sourceChara.baseElementNo, sourceChara.spec.tags, sourceChara.objectNo, baseElementNo, spec.tags, (int)damage);
			}

			buffs_.SetDefenceCountUp();

			// Death is handled only on the hit that crosses zero. A resurrect buff restores HP up
			// to maxHp and starts the invulnerable window. A dead-timed passive that leaves HP
			// above zero also counts as a resurrection. Otherwise kill listeners run.
			if (hp <= 0 && beforeHp > 0)
			{
				if (resurrectHp_ > 0)
				{
					hp_ = System.Math.Min(resurrectHp_, maxHp);
					resurrectTime_ = quest.time;
					buffs_.SetCountUp(dmBuffData.Type.Resurrect);
					quest.ChangeAddTriggerCond(dmTrigger.BuffCountResurrect, side, baseElementNo, spec.tags, objectNo, sourceElementNo, sourceTags, 1);
					quest.ChangeMaxTriggerCond(dmTrigger.BuffMaxResurrect, side, baseElementNo, spec.tags, objectNo, sourceElementNo, sourceTags, hp);
					quest.MakeHealMark(this);
					quest.PlayHealSe();
				}
				else if (AwakePassiveSkillDead())
				{
					quest.ChangeAddTriggerCond(dmTrigger.BuffCountResurrect, side, baseElementNo, spec.tags, objectNo, sourceElementNo, sourceTags, 1);
					quest.ChangeMaxTriggerCond(dmTrigger.BuffMaxResurrect, side, baseElementNo, spec.tags, objectNo, sourceElementNo, sourceTags, hp);
				}
				else
				{
					onKilledEvent.Invoke(this);
				}
			}

			// True when this hit killed the unit and nothing revived it.
			return hp <= 0 && beforeHp > 0;
		}

		/// <summary>
		/// Only a larger value replaces the current one, so overlapping buffs keep the strongest.
		/// </summary>
		public void SetResurrectBuff(int resurrectHp)
		{
			if (resurrectHp_ < resurrectHp)
				resurrectHp_ = resurrectHp;
		}

		public void ResetResurrectBuff()
		{
			resurrectHp_ = 0;
		}

		/// <summary>
		/// Enemies that cannot stack count as high grade and are worth more mana.
		/// </summary>
		public bool isHighGradeEnemy
		{
			get { return spec.type == dmElementData.ElementType.Enemy && !spec.canStack; }
		}

		public bool isLowerGradeEnemy
		{
			get { return spec.type == dmElementData.ElementType.Enemy && spec.canStack; }
		}

		public int DeadManaPool()
		{
			switch (spec.type)
			{
				case dmElementData.ElementType.Circle:	return 10;
				case dmElementData.ElementType.Daemon:	return 10;
				case dmElementData.ElementType.Enemy:	return isHighGradeEnemy ? 20 : 5;
				case dmElementData.ElementType.Gimmick:	return 1;
				case dmElementData.ElementType.Gate:	return 0;
				case dmElementData.ElementType.Monster:	return 1;
				case dmElementData.ElementType.Obstacle:return 0;
				default:								return 0;
			}
		}

		/*
		 * ---------------------------------------------------------
		 * 
		 * パッシブスキル
		 * 
		 */ 
		public void AwakePassiveSkillAlways()
		{
			// Each passive skill with a nonzero level rolls its ratio once per call, then fires
			// all of its abilities that are timed Always. This runs every buff frame.
			foreach (var skill in passiveSkills)
			{
				if (skill.level == 0)
					continue;

				if (skill.ratio < 1f && UnityEngine.Random.Range(0f, 1f) > skill.ratio)
					continue;

				foreach (var ability in skill.abilities)
				{
					if (ability.awakeTiming == dmAbilityData.AwakeTiming.Always)
						quest.AwakeAbility(ability, skill.level, 10, attackPos, angle, null, null, this, null, null);
				}
			}
		}

		public void AwakePassiveSkillSummon()
		{
			foreach (var skill in passiveSkills)
			{
				if (skill.level == 0)
					continue;

				if (skill.ratio < 1f && UnityEngine.Random.Range(0f, 1f) > skill.ratio)
					continue;

				foreach (var ability in skill.abilities)
				{
					if (ability.awakeTiming == dmAbilityData.AwakeTiming.Summon)
						quest.AwakeAbility(ability, skill.level, 10, attackPos, angle, null, null, this, null, null);
				}
			}
		}

		/// <summary>
		/// Fires attack-timed passives into an option object that may change the cloned attack
		/// data. It counts the skills that fired and returns the possibly changed data.
		/// </summary>
		public dmAttackData AwakePassiveSkillAttack(dmAttackData attackData)
		{
			int count = 0;
			var option = dmAwakeAbilityOption.AwakePassiveSkillAttack(attackData);
			foreach (var skill in passiveSkills)
			{
				bool awaked = false;
				if (skill.level == 0)
					continue;

				if (skill.ratio < 1f && UnityEngine.Random.Range(0f, 1f) > skill.ratio)
					continue;

				foreach (var ability in skill.abilities)
				{
					if (ability.awakeTiming == dmAbilityData.AwakeTiming.Attack)
						awaked = quest.AwakeAbility(ability, skill.level, 10, attackPos, angle, null, null, this, null, option) || awaked;
				}

				if (awaked)
					count++;
			}

			if (count > 0)
				quest.ChangeAddTriggerCond(dmTrigger.PassiveSkillCount, side, baseElementNo, spec.tags, objectNo, 0, null, count);

			return option.attackData;
		}

		/// <summary>
		/// Hit-timed passives. alreadyAbilities is passed through so the quest can avoid applying
		/// the same ability twice in one hit.
		/// </summary>
		public void AwakePassiveSkillHit(dmAbilityData ability, dmQuestChara target, HashSet<dmAbilityData> alreadyAbilities)
		{
			int count = 0;
			var option = dmAwakeAbilityOption.AwakePassiveSkillHit(ability, target);
			foreach (var skill in passiveSkills)
			{
				bool awaked = false;
				if (skill.level == 0)
					continue;

				if (skill.ratio < 1f && UnityEngine.Random.Range(0f, 1f) > skill.ratio)
					continue;

				foreach (var ab in skill.abilities)
				{
					if (ab.awakeTiming == dmAbilityData.AwakeTiming.Hit)
						awaked = quest.AwakeAbility(ab, skill.level, 10, attackPos, angle, null, alreadyAbilities, this, null, option) || awaked;
				}

				if (awaked)
					count++;
			}

			if (count > 0)
				quest.ChangeAddTriggerCond(dmTrigger.PassiveSkillCount, side, baseElementNo, spec.tags, objectNo, 0, null, count);
		}

		/// <summary>
		/// Defence-timed passives. It returns the buff hit data that the passives wrote into the
		/// option object.
		/// </summary>
		public dmBuff.HitData AwakePassiveSkillDefence(dmQuestChara attacker, HashSet<dmAbilityData> alreadyAbilities)
		{
			int count = 0;
			var option = dmAwakeAbilityOption.AwakePassiveSkillDefence(attacker);
			foreach (var skill in passiveSkills)
			{
				bool awaked = false;
				if (skill.level == 0)
					continue;

				if (skill.ratio < 1f && UnityEngine.Random.Range(0f, 1f) > skill.ratio)
					continue;

				foreach (var ability in skill.abilities)
				{
					if (ability.awakeTiming == dmAbilityData.AwakeTiming.Defence)
						awaked = quest.AwakeAbility(ability, skill.level, 10, attackPos, angle, null, alreadyAbilities, this, null, option) || awaked;
				}

				if (awaked)
					count++;
			}

			if (count > 0)
				quest.ChangeAddTriggerCond(dmTrigger.PassiveSkillCount, side, baseElementNo, spec.tags, objectNo, 0, null, count);

			return option.defenceBuff;
		}

		/// <summary>
		/// Kill-timed passives, filtered by the tags of the killed unit.
		/// </summary>
		public void AwakePassiveSkillKill(dmQuestChara target)
		{
			int count = 0;
			var option = dmAwakeAbilityOption.AwakePassiveSkillKill();
			foreach (var skill in passiveSkills)
			{
				bool awaked = false;
				if (skill.level == 0)
					continue;

				if (skill.ratio < 1f && UnityEngine.Random.Range(0f, 1f) > skill.ratio)
					continue;

				foreach (var ability in skill.abilities)
				{
					if (ability.awakeTiming != dmAbilityData.AwakeTiming.Kill)
						continue;

					if (!ability.isContainTags(target.baseElementNo, target.spec.division, target.spec.tags))
						continue;

					awaked = quest.AwakeAbility(ability, skill.level, 10, attackPos, angle, null, null, this, null, option) || awaked;
				}

				if (awaked)
					count++;
			}

			if (count > 0)
				quest.ChangeAddTriggerCond(dmTrigger.PassiveSkillCount, side, baseElementNo, spec.tags, objectNo, 0, null, count);
		}

		/// <summary>
		/// Returns whether the unit is alive after dead-timed passives ran, so SetDamage treats it
		/// as revived.
		/// </summary>
		public bool AwakePassiveSkillDead()
		{
			int count = 0;
			foreach (var skill in passiveSkills)
			{
				bool awaked = false;
				if (skill.level == 0)
					continue;

				if (skill.ratio < 1f && UnityEngine.Random.Range(0f, 1f) > skill.ratio)
					continue;

				foreach (var ability in skill.abilities)
				{
					if (ability.awakeTiming == dmAbilityData.AwakeTiming.Dead)
						awaked = quest.AwakeAbility(ability, skill.level, 10, attackPos, angle, null, null, this, null, null) || awaked;
				}

				if (awaked)
					count++;
			}

			if (count > 0)
				quest.ChangeAddTriggerCond(dmTrigger.PassiveSkillCount, side, baseElementNo, spec.tags, objectNo, 0, null, count);

			return hp > 0;
		}

		/*
		 * ---------------------------------------------------------
		 * 
		 * ノックバック
		 * 
		 */ 
		public void SetKnockback(dmQuestChara source, int distance, KnockbackCall call = null)
		{
			// The push points away from the source's attack cell along whichever axis differs,
			// with x checked first. When both are on the same cell, it falls back to pushing
			// opposite the facing.
			var srcPos = source.attackPos;
			var vec = dmChipPos.zero;
			if (chipPos.x != srcPos.x)
			{
				vec.x = chipPos.x >= srcPos.x ? 1 : -1;
			}
			else if (chipPos.z != srcPos.z)
			{
				vec.z = chipPos.z >= srcPos.z ? 1 : -1;
			}
			else
			{
				SetKnockback(distance, call);
				return;
			}

			dmDebug.Log("KNOCKBACK ENTRY => vec:" + vec.ToString() + ", distance:" + distance.ToString());
			knockbackQueue.Enqueue(new KnockbackData(vec, distance, source.objectNo, call));
		}

		/// <summary>
		/// The push goes along the axis with the larger offset from source, and ties go to x. An
		/// offset of (2, -2) pushes along +x.
		/// </summary>
		public void SetKnockback(dmChipPos source, int distance, KnockbackCall call = null)
		{
			dmChipPos vec;
			var diff = chipPos - source;
			int absX = System.Math.Abs(diff.x);
			int absZ = System.Math.Abs(diff.z);
			if (absX == absZ)
			{
				diff.z = 0;
				absZ = 0;
			}

			if (absX > absZ)
				vec = new dmChipPos(diff.x > 0 ? 1 : -1, 0, 0);
			else
				vec = new dmChipPos(0, 0, diff.z > 0 ? 1 : -1);

			knockbackQueue.Enqueue(new KnockbackData(vec, distance, 0, call));
		}

		/// <summary>
		/// Reuses the current knockback's direction when one is running. Otherwise the direction
		/// comes from the facing vector converted to chip units.
		/// </summary>
		public void SetKnockback(int distance, KnockbackCall call = null)
		{
			dmChipPos vec;
			if (knockbackData == null)
			{
				// 向いている方向の逆へ
				var forward = Quaternion.Euler(0f, angle, 0f) * new Vector3(0f, 0f, 1f);
				vec = quest.map.World2ChipPos(forward);
			}
			else
			{
				vec = knockbackData.vec;
			}
			knockbackQueue.Enqueue(new KnockbackData(vec, distance, 0, call));
		}

		/// <summary>
		/// Zero means no countdown. A shorter delay replaces a longer pending one.
		/// </summary>
		public void SetApotosis(float delay)
		{
			if (apotosis_ == 0 || apotosis_ > delay)
				apotosis_ = delay;
		}

		/// <summary>
		/// Starts the next queued knockback. The distance is cut to the free cells along the push.
		/// A push with no free cell is discarded. Otherwise the attack is cancelled and the unit
		/// returns to move mode while the slide runs as an action.
		/// </summary>
		private void ExecKnockback()
		{
			if (knockbackQueue.Count == 0)
				return;

			if (knockbackCoroutine != null)
				return;

			knockbackData = knockbackQueue.Dequeue();

			int distance = 0;
			for (; distance < knockbackData.distance; distance++)
			{
				var pos = chipPos + knockbackData.vec * (distance + 1);
				if (!floor.CanMove(this, pos, false))
					break;
			}

			knockbackData.distance = distance;
			if (distance == 0)
				return;

			CancelAttack();
			StartAction("knockback");
			SetMoveMode(0);
			knockbackCoroutine = StartCoroutine(RunKnockback());
		}

		/// <summary>
		/// Stops a slide midway, snaps to the cell under the current world position, and drops all
		/// queued pushes.
		/// </summary>
		private void CancelKnockback()
		{
			if (knockbackCoroutine != null)
			{
				StopCoroutine(knockbackCoroutine);
				FinishAction("knockback");
				chipPos_ = quest.map.World2ChipPos(transform.position);
				nextPos_ = chipPos;
				transform.position = quest.map.ChipPos2World(chipPos);
				walkDistance = 0;
				knockbackData = null;
				knockbackCoroutine = null;
			}
			knockbackQueue.Clear();
		}

		/// <summary>
		/// Slides linearly over KNOCKBACK_TIME seconds of quest time, updating nextPos_ as it
		/// crosses cells. It then snaps to the end cell and calls the callback with the real
		/// distance.
		/// </summary>
		private IEnumerator RunKnockback()
		{
			int distance = 0;
			while (distance < knockbackData.distance)
			{
				var pos = chipPos + knockbackData.vec * (distance + 1);
				if (!floor.CanMove(this, pos, false))
					break;
				distance++;
			}

			// The distance is measured again here, because the floor may have changed since
			// ExecKnockback.
			var curve = AnimationCurve.Linear(0f, 0f, KNOCKBACK_TIME, distance);
			var startPos = transform.position;
			var endPos = chipPos + knockbackData.vec * distance;
			var vec = quest.map.ChipPos2World(knockbackData.vec);
			var now = quest.time;
			while (quest.time < now + KNOCKBACK_TIME)
			{
				var pos = startPos + vec * curve.Evaluate(quest.time - now);
				var chippos = quest.map.World2ChipPos(pos);
				transform.position = pos;
				nextPos_ = chippos;
				walkDistance = 0;
				yield return null;
			}

			transform.position = quest.map.ChipPos2World(endPos);
			nextPos_ = endPos;
			walkDistance = 0;

			if (knockbackData.call != null)
				knockbackData.call(this, knockbackData.vec, distance);

			FinishAction("knockback");
			knockbackData = null;
			knockbackCoroutine = null;
		}

		/// <summary>
		/// One queued push: unit direction, cells, source object number (0 when none) and an
		/// optional landing callback.
		/// </summary>
		private class KnockbackData
		{
			public dmChipPos vec;
			public int distance;
			public int source;
			public KnockbackCall call;

			public KnockbackData(dmChipPos vec, int distance, int source, KnockbackCall call)
			{
				this.vec = vec;
				this.distance = distance;
				this.source = source;
				this.call = call;
			}
		}

		public dmRealtimeEvolveData GetRealtimeEvolveData()
		{
			return spec.realtimeEvolveBaseSpec.realtimeEvolve;
		}

		public void SetPopFrequency(float coef)
		{
			popFrequency_ = 1f + coef;
		}

		/// <summary>
		/// The cell an attack originates from. Square multi-chip units use the footprint corner
		/// that faces angle. A 2 by 2 unit at (5, 0, 5) facing 90 uses (4, 0, 5). Other units use
		/// chipPos.
		/// </summary>
		public dmChipPos GetAttackPos(float attackAngle)
		{
			if (spec.chipMax == 1)
				return chipPos;

			if (spec.chipSize.x != spec.chipSize.z)
				return chipPos;

			while (attackAngle < 0) attackAngle += 360;
			while (attackAngle > 360) attackAngle -= 360;

			if (attackAngle <= 45 || attackAngle >= 315)
				return chipPos;

			if (45 < attackAngle && attackAngle <= 135)
				return dmChipPos.Add(chipPos, 1 - spec.chipSize.x, 0);

			if (135 < attackAngle && attackAngle <= 225)
				return dmChipPos.Add(chipPos, 1 - spec.chipSize.x, 1 - spec.chipSize.z);

			return dmChipPos.Add(chipPos, 0, 1 - spec.chipSize.z);
		}

		/*
		 * ---------------------------------------------------------
		 * 
		 * チップサイズ
		 * 
		 */ 
		public bool inChipSize(dmChipPos pos)
		{
			// Whether the cell is covered by the footprint at the current cell.
			return ContainChipSize(chipPos, spec.chipSize, spec.chipMax, angle, pos);
		}

		public bool inChipSize(int x, int z)
		{
			return ContainChipSize(chipPos, spec.chipSize, spec.chipMax, angle, x, z);
		}

		public bool moveTargetInChipSize(dmChipPos pos)
		{
			if (!moveTarget_.HasValue)
				return false;

			return ContainChipSize(moveTarget_.Value, spec.chipSize, spec.chipMax, angle, pos);
		}

		public bool moveTargetInChipSize(int x, int z)
		{
			if (!moveTarget_.HasValue)
				return false;

			return ContainChipSize(moveTarget_.Value, spec.chipSize, spec.chipMax, angle, x, z);
		}

		/// <summary>
		/// Calls back for every covered cell. Gates also report the cells directly above and below
		/// in z.
		/// </summary>
		public void ChipSizeList(System.Action<int, int, int> call = null)
		{
			if (spec.type == dmElementData.ElementType.Gate)
			{
				var up = dmChipPos.Step(chipPos, dmChipPos.Dir.Up, 1);
				var down = dmChipPos.Step(chipPos, dmChipPos.Dir.Down, 1);
				call(up.x, up.y, up.z);
				call(down.x, down.y, down.z);
			}
			MakeChipSizeList(chipPos, spec.chipSize, spec.chipMax, angle, call);
		}

		/// <summary>
		/// Also reports the footprint at the cell being walked to, so both cells count as occupied
		/// mid-step.
		/// </summary>
		public void ChipSizeListWithMoveTarget(System.Action<int, int, int> call = null)
		{
			ChipSizeList(call);
			if (moveTarget.HasValue)
				MakeChipSizeList(moveTarget.Value, spec.chipSize, spec.chipMax, angle, call);
		}

		public void RoundChip(System.Action<int, int, int> call)
		{
			MakeRoundChipList(chipPos, spec.chipSize, spec.chipMax, angle, call);
		}

		private static bool ContainChipSize(dmChipPos mypos, dmChipPos mysize, int maxsize, float angle, dmChipPos pos)
		{
			return ContainChipSize(mypos, mysize, maxsize, angle, pos.x, pos.z);
		}

		/// <summary>
		/// Square footprints extend toward lower x and z from mypos; 2 by 2 at (5, 5) covers x 4–5
		/// and z 4–5. Other shapes rotate the size by angle and test each axis between mypos and
		/// the far corner.
		/// </summary>
		private static bool ContainChipSize(dmChipPos mypos, dmChipPos mysize, int maxsize, float angle, int x, int z)
		{
			if (maxsize == 1)
				return mypos.x == x && mypos.z == z;

			if (mysize.x == mysize.z)
				return mypos.x - mysize.x < x && x <= mypos.x && mypos.z - mysize.z < z && z <= mypos.z;

			if (mypos.x == x && mypos.z == z)
				return true;

			int rx = 0;
			int rz = 0;
			dmAbilityData.PreRotate(angle, ref rx, ref rz);
			dmAbilityData.Rotate(ref mysize, rx, rz);
			var end = mypos - mysize;

			bool inX;
			if (mypos.x == end.x)
				inX = mypos.x == x;
			else if (mypos.x >= end.x)
				inX = end.x < x && x <= mypos.x;
			else
				inX = mypos.x <= x && x < end.x;

			bool inZ;
			if (mypos.z == end.z)
				inZ = mypos.z == z;
			else if (mypos.z >= end.z)
				inZ = end.z < z && z <= mypos.z;
			else
				inZ = mypos.z <= z && z < end.z;

			return inX && inZ;
		}

		/// <summary>
		/// Lists covered cells with the same shape rules as ContainChipSize. A null callback does
		/// nothing.
		/// </summary>
		public static void MakeChipSizeList(int myx, int myy, int myz, dmChipPos mysize, int maxsize, float angle, System.Action<int, int, int> call = null)
		{
			if (call == null)
				return;

			if (maxsize == 1)
			{
				call(myx, myy, myz);
				return;
			}

			if (mysize.x == mysize.z)
			{
				int sx = myx - mysize.x;
				int sz = myz - mysize.z;
				for (int x = sx + 1; x <= myx; x++)
				{
					for (int z = sz + 1; z <= myz; z++)
						call(x, myy, z);
				}
				return;
			}

			int rx = 0;
			int rz = 0;
			dmAbilityData.PreRotate(angle, ref rx, ref rz);
			dmAbilityData.Rotate(ref mysize, rx, rz);
			var end = dmChipPos.Sub(myx, myy, myz, mysize);
			int dx = myx >= end.x ? -1 : 1;
			int dz = myz >= end.z ? -1 : 1;
			for (int x = myx; x != end.x; x += dx)
			{
				for (int z = myz; z != end.z; z += dz)
					call(x, myy, z);
			}
		}

		public static void MakeChipSizeList(dmChipPos mypos, dmChipPos mysize, int maxsize, float angle, System.Action<int, int, int> call = null)
		{
			MakeChipSizeList(mypos.x, mypos.y, mypos.z, mysize, maxsize, angle, call);
		}

		/// <summary>
		/// Lists the ring of cells just outside the footprint: the 8 neighbours for one cell, the
		/// perimeter for larger shapes.
		/// </summary>
		public static void MakeRoundChipList(int myx, int myy, int myz, dmChipPos mysize, int maxsize, float angle, System.Action<int, int, int> call)
		{
			if (maxsize == 1)
			{
				for (int x = myx - 1; x <= myx + 1; x++)
				{
					for (int z = myz - 1; z <= myz + 1; z++)
					{
						if (x == myx && z == myz)
							continue;
						call(x, myy, z);
					}
				}
				return;
			}

			if (mysize.x == mysize.z)
			{
				int sx = myx - mysize.x;
				int sz = myz - mysize.z;
				for (int x = sx; x <= myx + 1; x++)
				{
					call(x, myy, myz + 1);
					call(x, myy, sz);
				}
				for (int z = sz + 1; z <= myz; z++)
				{
					call(myx + 1, myy, z);
					call(sx, myy, z);
				}
				return;
			}

			int rx = 0;
			int rz = 0;
			dmAbilityData.PreRotate(angle, ref rx, ref rz);
			dmAbilityData.Rotate(ref mysize, rx, rz);
			var end = dmChipPos.Sub(myx, myy, myz, mysize);
			int dx = myx >= end.x ? -1 : 1;
			int dz = myz >= end.z ? -1 : 1;
			for (int x = myx - dx; x != end.x + dx; x += dx)
			{
				call(x, myy, myz - dz);
				call(x, myy, end.z + dz);
			}
			for (int z = myz; z != end.z; z += dz)
			{
				call(myx - dx, myy, z);
				call(end.x + dx, myy, z);
			}
		}

		public static void MakeRoundChipList(dmChipPos mypos, dmChipPos mysize, int maxsize, float angle, System.Action<int, int, int> call)
		{
			MakeRoundChipList(mypos.x, mypos.y, mypos.z, mysize, maxsize, angle, call);
		}

		/// <summary>
		/// Maps unit type to ability target side. Unknown types count as obstacles.
		/// </summary>
		public static dmAbilityData.Side GetAbilitySide(dmElementData.ElementType type)
		{
			switch (type)
			{
				case dmElementData.ElementType.Daemon:
				case dmElementData.ElementType.Circle:
				case dmElementData.ElementType.Monster:
				case dmElementData.ElementType.Gimmick:
				case dmElementData.ElementType.Gate:
					return dmAbilityData.Side.Friend;
				case dmElementData.ElementType.Enemy:
					return dmAbilityData.Side.Enemy;
				case dmElementData.ElementType.Obstacle:
					return dmAbilityData.Side.Obstacle;
				default:
					return dmAbilityData.Side.Obstacle;
			}
		}

		/// <summary>
		/// Returns the opposing side, or 0 for any other value.
		/// </summary>
		public static int GetTargetSide(int side)
		{
			switch (side)
			{
				case FRIEND_SIDE:	return ENEMY_SIDE;
				case ENEMY_SIDE:	return FRIEND_SIDE;
				default:			return 0;
			}
		}

		/// <summary>
		/// A minimal listener list. Unlike UnityEvent, listeners here are plain delegates.
		/// </summary>
		public class CharaEvent<T>
		{
			private List<UnityEngine.Events.UnityAction<T>> callList = new List<UnityEngine.Events.UnityAction<T>>();

			public CharaEvent()
			{
			}

			public void AddListener(UnityEngine.Events.UnityAction<T> call)
			{
				callList.Add(call);
			}

			public void RemoveListener(UnityEngine.Events.UnityAction<T> call)
			{
				var index = callList.FindIndex(c => call == c);
				if (index >= 0)
					callList.RemoveAt(index);
			}

			/// <summary>
			/// Listeners must not add or remove listeners during Invoke, because changing a List
			/// while enumerating it throws.
			/// </summary>
			public void Invoke(T arg)
			{
				foreach (var c in callList)
					c.Invoke(arg);
			}
		}

		public class CharaEvent<T1, T2>
		{
			private List<UnityEngine.Events.UnityAction<T1, T2>> callList = new List<UnityEngine.Events.UnityAction<T1, T2>>();

			public CharaEvent()
			{
			}

			public void AddListener(UnityEngine.Events.UnityAction<T1, T2> call)
			{
				callList.Add(call);
			}

			public void RemoveListener(UnityEngine.Events.UnityAction<T1, T2> call)
			{
				var index = callList.FindIndex(c => call == c);
				if (index >= 0)
					callList.RemoveAt(index);
			}

			public void Invoke(T1 arg1, T2 arg2)
			{
				foreach (var c in callList)
					c.Invoke(arg1, arg2);
			}
		}

		public class OnHitEvent : UnityEngine.Events.UnityEvent<dmQuestChara, dmAbilityData, dmQuestChara, int> { }
		public class OnDamageEvent : UnityEngine.Events.UnityEvent<dmQuestChara, dmAbilityData, dmQuestChara, int> { }
		public class OnUpdateEvent : UnityEngine.Events.UnityEvent<dmQuestChara> { }

		// HP変化・撃破時イベント
		public CharaEvent<dmQuestChara> onHpChangeEvent = new CharaEvent<dmQuestChara>();
		/// <summary>
		/// Invoked with killer and victim. Nothing here raises it.
		/// </summary>
		public CharaEvent<dmQuestChara, dmQuestChara> onKillEvent = new CharaEvent<dmQuestChara, dmQuestChara>();
		public CharaEvent<dmQuestChara> onKilledEvent = new CharaEvent<dmQuestChara>();
		// キャラ攻撃時イベント
		public CharaEvent<dmQuestChara, dmAbilityData> onAttackEvent = new CharaEvent<dmQuestChara, dmAbilityData>();
		public OnHitEvent onHitEvent = new OnHitEvent();
		public OnDamageEvent onDamageEvent = new OnDamageEvent();
		/// <summary>
		/// onUpdateEvent runs at the start of each Ready or Run frame. onLastUpdateEvent runs on
		/// every exit of those frames.
		/// </summary>
		public OnUpdateEvent onUpdateEvent = new OnUpdateEvent();
		public OnUpdateEvent onLastUpdateEvent = new OnUpdateEvent();

		public int objectNo { get { return objectNo_; } }
		private int objectNo_;
		public long characterNo { get { return characterNo_; } }
		private long characterNo_;
		public int elementNo { get { return chara.elementNo; } }
		public int baseElementNo { get { return chara.baseElementNo; } }

		private State state_;
		public State state { get { return state_; } }
		private dmQuest quest_;
		private dmFloor floor_;
		private string charaname_;
		private dmCharacter chara_;
		private GameObject child_;
		private GameObject model_;
		private Transform rotateTransform_;
		private bool hasAttackAfter_;
		private PlayableDirector attackCutscene_;
		private bool attackCutscenePlaying_;
		private string attackCutsceneName_;
		private bool attackCutsceneNameChange_;

		private bool alivable_ = true;

		/// <summary>
		/// The override set for spawned or evolved names wins; otherwise the character's name is
		/// used.
		/// </summary>
		public string charaName { get { return (!string.IsNullOrEmpty(charaname_)) ? charaname_ : chara.name; } set { charaname_ = value; } }
		public dmCharacter chara { get { return chara_; } }
		public dmElementData spec { get { return chara.elem; } }
		public dmVoice voice { get { return chara.voice; } }

		private GameObject child { get { return child_; } }
		private GameObject model { get { return model_; } }

		public dmChipPos chipPos { get { return chipPos_; } }

		public dmChipPos attackPos { get { return GetAttackPos(angle); } }

		/// <summary>
		/// Remaining distance to the step target. Gimmicks treat 0.1 or less as standing still.
		/// </summary>
		float walkDistance = 0;

		// 攻撃対象角度

		private float angle_;
		private float targetAngle_;
		public float angle { get { return angle_; } }
		public dmAttackData attackData { get { return attackData_; } }

		public dmMoveAttr move { get { return move_; } }

		[SerializeField]
		private int hp_;
		private int maxHp_;

		[SerializeField]
		public int hp { get { return hp_; } }
		public int maxHp { get { return maxHp_; } }

		public dmAffectAttrData affect { get { return affect_; } }

		/// <summary>
		/// Movement is possible only with a positive speed after buffs.
		/// </summary>
		public bool canMove { get { return move.speed > 0; } }

		private int skillGauge_;
		/// <summary>
		/// Writes go through SetSkillGauge, which clamps and signals readiness.
		/// </summary>
		[SerializeField]
		public int skillGauge { get { return skillGauge_; } set { SetSkillGauge(value); } }


		float hate_;
		public float hate { get { return hate_; } }

		public bool confuse { get { return confuse_; } }
		public bool seal { get { return seal_; } }
		public bool alivable { get { return alivable_; } }

		private bool isRealtimeEvolve_;
		public bool isRealtimeEvolve { get { return isRealtimeEvolve_; } }

		/// <summary>
		/// Object number of the circle that spawned this unit, or 0.
		/// </summary>
		private int summonCircle_ = 0;
		private float nextPopupTime_ = 0.0f;
		private NamePostfixer namepostfixer_ = null;
		private dmCharacter popupChara_ = null;
		private float nextRepopTime_ = 0.0f;


		// 攻撃対象
		[SerializeField]
		public int attackTargetNo { get { return attackTargetNo_; } }

        private GameObject realtimeEffect_;
        private GameObject activeskillEffect_;

		public int summonCircle { get { return summonCircle_; } }
		public float nextPopupTime { get { return nextPopupTime_; } }
		public float nextRepopTime { get { return nextRepopTime_; } }

		private int enemyNo_ = 0;
		private bool nolimitEnemy_;
		private int appearno_ = 0;
		private int helpChara_ = 0;
		private IEnumerable<dmRewardData> rewards_;

		public int enemyAppearNo { get { return appearno_; } }

        private dmChipPos initPos_ = new dmChipPos();

		private float lastSkillGaugeTime_ = 0;
		
		public int enemyNo { get { return enemyNo_; } }
		public bool nolimitEnemy { get { return nolimitEnemy_; } }
		public IEnumerable<dmRewardData> rewards { get { return rewards_; } }
	
		public bool isHelpChara { get { return helpChara_ > 0; } }
		public int helpCharNo { get { return helpChara_; } }

		dmAffectAttrData affect_;

		public int side { get { return side_; } }
		private int side_;

		private bool confuse_;
		private bool confuseAttack_;
		private bool seal_;

		/// <summary>
		/// Next unit in this cell's floor chain for single-cell units. Large units keep one link
		/// per covered cell in charamapLarge_.
		/// </summary>
		private dmQuestChara charamap_;

		private dmQuestChara.LargeCharaMap charamapLarge_;

		public bool isActionPlaying { get { return GetActionPlaying(); } }
		public bool isAttackPlaying { get { return GetAttackPlaying(); } }
		/// <summary>
		/// True while a push is queued or sliding.
		/// </summary>
		public bool isKnockbackMoving { get { return knockbackQueue.Count > 0 || knockbackCoroutine != null; } }
		public dmChipPos? moveTarget { get { return moveTarget_; } }
		/// <summary>
		/// True while stepping or turning.
		/// </summary>
		public bool isMoving { get { return moveTarget_.HasValue || targetAngle_ != angle; } }
		public dmQuest quest { get { return quest_; } }
		public dmFloor floor { get { return floor_; } }
		public dmBuffSet buffs { get { return buffs_; } }

		public float attackingWaitTime { get { return attackingWaitTime_; } }
		/// <summary>
		/// Seconds elapsed since the resume time passed, or 0 while none is pending.
		/// </summary>
		public float attackingWaitResumeTime
		{
			get
			{
				return (attackingWaitResumeTime_ != 0 && quest.questLap >= attackingWaitResumeTime_) ? quest.questLap - attackingWaitResumeTime_ : 0f;
			}
		}
		/// <summary>
		/// True when no hold on the period timer is active.
		/// </summary>
		public bool attackingWaitFlag { get { return attackingWaitFlag_ == 0; } }

		public bool isActiveSkillRunning { get { return activeSkillRoutine_ != null; } }
		public dmAbilityData.Side abilitySide { get { return GetAbilitySide(spec.type); } }
		public HashSet<int> exceptTargets { get { return exceptTargets_; } }
		public dmActiveSkillData activeSkill { get { return chara.activeSkill; } }
		public List<dmPassiveSkillData> passiveSkills { get { return passiveSkills_; } }

		/// <summary>
		/// The same centre offset that SetupChild applies to square multi-chip models.
		/// </summary>
		public Vector3 centerPosition
		{
			get
			{
				if (spec.chipMax > 1)
					return new Vector3((spec.chipSize.x - 1) * 0.5f, 0f, (spec.chipSize.z - 1) * -0.5f);
				return Vector3.zero;
			}
		}

		public bool isDisplayDatail
		{
			get
			{
				switch (spec.type)
				{
					case dmElementData.ElementType.Daemon:
					case dmElementData.ElementType.Enemy:
					case dmElementData.ElementType.Monster:
						return true;
				}
				return false;
			}
		}

		public AnimState animState { get { return animstate_; } }

		// 種別から所属陣営を返す
		public static int GetSide(dmElementData.ElementType type)
		{
			// Obstacles and unknown types belong to side 0.
			switch (type)
			{
				case dmElementData.ElementType.Obstacle:
					return 0;
				case dmElementData.ElementType.Daemon:
				case dmElementData.ElementType.Circle:
				case dmElementData.ElementType.Monster:
				case dmElementData.ElementType.Gimmick:
				case dmElementData.ElementType.Gate:
					return FRIEND_SIDE;
				case dmElementData.ElementType.Enemy:
					return ENEMY_SIDE;
				default:
					return 0;
			}
		}

		public dmFloorData.dmObstacleData obstacleSpec { get { return this.obstacleSpec_; } }
		private dmFloorData.dmObstacleData obstacleSpec_;

		/// <summary>
		/// Move or Attack: picks ExecMove or ExecAttack in DoRun.
		/// </summary>
		private ActMode actmove_;
		private enum ActMode
		{
			Move,
			Attack
		}
		private dmHud hud;

		public float chipEntryTime { get { return chipEntryTime_; } }
		public float lastDamagedTime { get { return this.lastDamageTime_; } }

		/// <summary>
		/// Assigning goes through SetVisible, which toggles every renderer.
		/// </summary>
		public bool visible { get { return visible_; } set { SetVisible(value); } }
		private bool visible_;

		private bool immortal_ = false;

		public bool immortal    { get { return immortal_; } }

        private int approachEnemy_;
		public int approachEnemy    { get { return approachEnemy_; } }

		public void SetDisableAttack()
		{
			attackDisable_ = true;
			SetBuffDarty();
		}

		public void SetEnableAttack()
		{
			attackDisable_ = false;
			SetBuffDarty();
		}

		/// <summary>
		/// True for monsters and stacking enemies that are standing still.
		/// </summary>
		public bool isVisibleCheck
		{
			get
			{
				return (spec.type == dmElementData.ElementType.Monster || (spec.type == dmElementData.ElementType.Enemy && spec.canStack)) && !isMoving;
			}
		}

		/// <summary>
		/// Skips the work when unchanged unless forced. SetupChild forces it so a new model
		/// inherits the flag.
		/// </summary>
		private bool SetVisible(bool value, bool force = false)
        {
            if (visible_ == value && !force)
                return visible_;

            if (child != null)
            {
                foreach (var r in child.GetComponents<Renderer>())
                    r.enabled = value;
                foreach (var r in child.GetComponentsInChildren<Renderer>())
                    r.enabled = value;
            }

			visible_ = value;
			return visible_;
        }

        /// <summary>
        /// Entering confusion re-arms the single confused attack.
        /// </summary>
        private void SetConfuse(bool flag)
        {
            if (!confuse_)
            {
                if (flag)
                    confuseAttack_ = false;
            }
            confuse_ = flag;
        }

        /// <summary>
        /// Ignored without an active skill or when the quest disallows skills. A seal blocks only
        /// increases. The value is capped at the skill's max. Reaching the max from below spawns
        /// the ready aura and sound once.
        /// </summary>
        private void SetSkillGauge(int value)
		{
            if (activeSkill == null)
                return;

            if (!quest.setting.canActiveSkill)
                return;

			if (seal && value > skillGauge_)
				return;

			var enabled = skillGauge_ >= activeSkill.maxSkillGauge;

			if (value > activeSkill.maxSkillGauge)
				value = activeSkill.maxSkillGauge;

			skillGauge_ = value;

			if (!enabled && skillGauge_ >= activeSkill.maxSkillGauge)
			{
				if (activeskillEffect_ == null)
                    activeskillEffect_ = quest.CreateDaemonEffectForActiveSkill(gameObject);
                quest.se.PlayActiveSkillReady();
			}
		}

		/// <summary>
		/// A daemon set up during Ready starts with 30% of the gauge, floored; a max of 100 gives
		/// 30. This write skips SetSkillGauge's checks.
		/// </summary>
		public void SetupDaemon()
		{
			if (activeSkill != null && quest.state == dmQuest.QuestState.Ready)
			{
                skillGauge_ += Mathf.FloorToInt(activeSkill.maxSkillGauge * 0.3f);
			}
		}

		public void SetupCircle(dmCharacter monster)
		{
			this.popupChara_ = monster;
			this.namepostfixer_ = new NamePostfixer();
		}

        /// <summary>
        /// Obstacles take HP from map data. One that cannot be broken and has 0 HP gets 1, then the
        /// object is marked static.
        /// </summary>
        public void SetupObstacle(dmFloorData.dmObstacleData spec)
        {
            maxHp_ = spec.maxHp;
            hp_ = spec.maxHp;
            this.obstacleSpec_ = spec;
			if (!this.spec.canBroken && this.hp_ == 0)
				this.maxHp_ = this.hp_ = 1;

			GameObjectSetStaticRecursive.Execute(gameObject);
		}

        public void SetupGate(dmQuestData.dmGateData spec)
        {
            maxHp_ = spec.maxHp;
            hp_ = spec.maxHp;
        }

		/// <summary>
		/// Friendly help characters have their active skill cleared but keep their passive levels.
		/// </summary>
		public void SetupHelpChara(int no)
		{
			if(side == FRIEND_SIDE)
				chara.SetupSkillLevel(null, chara.passiveSkills);
			
			helpChara_ = no;
		}

		/// <summary>
		/// Stores wave and reward data used at death, and applies immortality when the group has
		/// it.
		/// </summary>
		public void SetupEnemy(dmQuestData.dmWaveData wave, dmQuestData.dmEnemyGroupData enemy, int appearno, IEnumerable<dmRewardData> rewards)
		{
			if (enemy.immortal)
                this.SetupImmortal();

			enemyNo_ = enemy.no;
			nolimitEnemy_ = wave.nolimit;
			appearno_ = appearno;
			rewards_ = rewards;
        }

		/// <summary>
		/// Follows this unit's link for the given cell in the floor chain.
		/// </summary>
		public dmQuestChara nextchara(dmChipPos pos)
        {
            return charamap(pos);
        }

		public dmQuestChara nextchara(int x, int z)
		{
			return charamap(x,z);
		}

		/// <summary>
		/// True for offsets strictly inside the footprint size on both axes.
		/// </summary>
		bool isInnerLargeCharmap(int x, int z)
        {
            return -spec.chipSize.x < x && x < spec.chipSize.x && -spec.chipSize.z < z && z < spec.chipSize.z;
        }

        /// <summary>
        /// Single-cell units keep one link. Large units look up the link for the given cell.
        /// </summary>
        public dmQuestChara charamap(int x, int z)
        {
            if (charamapLarge_ == null)
            {
                return charamap_;
            }
           return charamapLarge_.Find(x,z);
        }

        public dmQuestChara charamap(dmChipPos pos)
        {
            if (charamapLarge_ == null)
            {
                return charamap_;
            }
            return charamapLarge_.Find(pos);
        }

        /// <summary>
        /// Stores the next unit in the chain for pos and returns it.
        /// </summary>
        public dmQuestChara SetCharamap(dmQuestChara chara, dmChipPos pos)
        {
            if (charamapLarge_ == null)
            {
                charamap_ = chara;
            }
            else
            {
                charamapLarge_.Add(pos, chara);
            }
            return chara;
        }

        /// <summary>
        /// Links every covered in-field cell into the floor's chains.
        /// </summary>
        public void RegistCharamap(dmFloor floor)
        {
            ChipSizeList((x, y, z) => {
                var a = new dmChipPos(x, y, z);
                if(floor.InGameField(a))
                    floor.RegistCharamapSub(this, a);
            });
        }

        public void ResetCharamap()
        {
            if (charamapLarge_ == null)
            {
                charamap_ = null;
            }
            else
                charamapLarge_.Reset();
        }

		/// <summary>
		/// Fixed-size list of (cell, next unit) links, one per covered cell, with the capacity set
		/// to the footprint area.
		/// </summary>
		private class LargeCharaMap
		{
			private Item[] items;
			private int number;

			public LargeCharaMap(dmChipPos size)
			{
				items = new Item[(size.x) * (size.z)];
			}

			/// <summary>
			/// Updates the link for an existing cell, or reuses the first slot with no unit, or
			/// appends. Appending more distinct cells than the capacity throws.
			/// </summary>
			public void Add(dmChipPos pos, dmQuestChara chara)
			{
				for (int i = 0; i < number; i++)
				{
					if (items[i].pos == pos)
					{
						items[i].chara = chara;
						return;
					}
					else if (items[i].chara == null)
					{
						items[i].pos = pos;
						items[i].chara = chara;
						return;
					}
				}
				items[number].Set(pos, chara);
				number++;
			}

			public dmQuestChara Find(dmChipPos pos)
			{
				for (int i = 0; i < number; i++)
				{
					if (items[i].pos == pos)
						return items[i].chara;
				}
				return null;
			}
			public dmQuestChara Find(int x, int z)
			{
				for (int i = 0; i < number; i++)
				{
					if (items[i].pos.x == x && items[i].pos.z == z)
						return items[i].chara;
				}
				return null;
			}

			/// <summary>
			/// Setting number to 0 makes Find ignore old entries and Add refill from the first
			/// slot.
			/// </summary>
			public void Reset()
			{
				foreach (Item item in items)
					item.Reset();
				number = 0;
			}

			private struct Item
			{
				public dmChipPos pos;
				public dmQuestChara chara;
				public void Set(dmChipPos pos, dmQuestChara chara)
				{
					this.pos = pos;
					this.chara = chara;
				}
				public void Reset()
				{
					this.chara = null;
				}
			}
		};



		public bool canRealtimeEvolve { get { return GetCanRealtimeEvolve(); } }
		/// <summary>
		/// False when the element cannot evolve, evolution is running or done, or the quest already
		/// flags this spec number.
		/// </summary>
		private bool GetCanRealtimeEvolve()
		{
			if (!spec.CanRealtimeEvolve)
				return false;


			if (this.realtimeEvolvePlayable != null || this.realtimeEvolveRoutine != null || this.isRealtimeEvolve_)
				return false;

			if (quest.GetRealtimeEvolve(this.spec.no))
				return false;

			return true;
		}

		public override string ToString()
		{
			return objectNo.ToString() + ':' + (this.chara == null ? "null" : this.chara.ToString()) + ", pos:" + this.chipPos.ToString() + ", angle:" + this.angle.ToString();
		}

		/// <summary>
		/// Identity is the object number, so two components with the same number compare equal.
		/// </summary>
		public override int GetHashCode()
		{
			return objectNo;
		}

		public override bool Equals(object obj)
		{
			if ((object)obj == null || this.GetType() != obj.GetType())
				return false;

			var other = (dmQuestChara)obj;
			return objectNo == other.objectNo;
		}

		public bool Equals(dmQuestChara other)
		{
			if (other == null)
				return false;

			return objectNo == other.objectNo;
		}

        /// <summary>
        /// Sets the state only. Update acts on it next frame.
        /// </summary>
        public void SetState(State state) {
			state_ = state;
		}


		/// <summary>
		/// Makes SetHP keep at least 1 HP. Each call may add one more callback, and earlier ones
		/// are kept.
		/// </summary>
		public void SetupImmortal(System.Action<dmQuestChara> call = null) {
			immortal_ = true;
			if (call != null)
				immortalCall.Add(call);
		}

		public void ResetImmortal() {
			immortal_ = false;
		}

		public void SetApproachEnemy(int num)
        {
            approachEnemy_ = num;
        }
	}
}
