using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Quest
{
	/// <summary>
	/// 戦闘フロア（マップの1階層）. Holds the floor's layout (spec), the units standing on it and a
	/// per-cell index of them (charamap: each cell's first unit, the rest linked through the units'
	/// own charamap entries), and answers the battle's questions about the grid: where a unit may
	/// stand or move, which cells an ability reaches, which units it hits, and routes.
	/// Cells are addressed by x and z; y of a dmChipPos is the floor index.
	/// </summary>
	public class dmFloor
	{
		/// <summary>
		/// Called for each unit an ability reaches; returning false stops the listing.
		/// </summary>
		public delegate bool AttackTargetCall(dmQuestChara chara);

		/// <summary>
		/// CharaStack: other units make a cell dearer (they stand in the way). CharaThrough: the
		/// route ignores other units and is blocked only by the field.
		/// </summary>
		public enum RouteMode
		{
			CharaStack,
			CharaThrough,
		}

		//! 向きの候補（下・左・上・右）
		public static readonly float[] ANGLES = { 0f, 90f, 180f, 270f };

		//! 経路マップの値: 進入不可 / 未到達
		public const int WEIGHT_BLOCK = 9999999;
		public const int WEIGHT_NONE = -1;

		//! 他キャラがいるマスを通る追加コスト（CharaStack）
		const int STACK_COST = 3;
		//! フロア1階層のワールド高さ
		const float FLOOR_HEIGHT = -100f;

		private dmFloorData spec_;
		private int index_;
		private List<dmQuestChara> charas_ = new List<dmQuestChara>();
		private dmQuestChara[,] charamap_;
		private bool[,] noInvasion_;
		private dmGuideStone guideStone_;
		private GameObject floorObject_;
		private List<dmQuestChara> obstacles_ = new List<dmQuestChara>();

		// 迷子時の目標: 陣営ごとのゴールからの距離マップ
		private Dictionary<int, int[,]> missingMaps_ = new Dictionary<int, int[,]>();
		private bool missingMapDarty_ = true;
		private dmQuest quest_;

		private List<FloorAbilityState> abilities_ = new List<FloorAbilityState>();
		private List<SceneEffectState> sceneEffects_ = new List<SceneEffectState>();

		public dmFloorData spec { get { return spec_; } }
		public int index { get { return index_; } }
		public List<dmQuestChara> charas { get { return charas_; } }
		public dmGuideStone guideStone { get { return guideStone_; } }

		/// <summary>
		/// The world height of the floor's ground (a floor per 100 units downward, plus the
		/// layout's base offset).
		/// </summary>
		public float baseElevation { get { return index_ * FLOOR_HEIGHT + spec_.basePos.y; } }

		//---------------------------------------------------------------
		// 準備

		public void Setup(dmQuest quest, dmQuestData.dmDegreeData degree, dmFloorData spec, int index)
		{
			quest_ = quest;
			spec_ = spec;
			index_ = index;
			charas_.Clear();
			charamap_ = new dmQuestChara[spec.size.x, spec.size.z];
			noInvasion_ = new bool[spec.size.x, spec.size.z];
			foreach (var pos in spec.noInvasionPos)
			{
				if (InGameField(pos.x, pos.z))
					noInvasion_[pos.x, pos.z] = true;
			}
			abilities_.Clear();
			foreach (var ability in spec.floorAbilities)
				abilities_.Add(new FloorAbilityState(ability));
			sceneEffects_.Clear();
			foreach (var scene in spec.sceneEffects)
				sceneEffects_.Add(new SceneEffectState(scene));
			missingMapDarty_ = true;
		}

		/// <summary>
		/// Loads what the floor shows besides its prefab (the map's loader fetches the floor
		/// bundle): the guide stone model and the floor abilities' and scene effects' resources.
		/// </summary>
		public IEnumerator Load(dmQuest quest)
		{
			yield return dmGuideStone.Load();
			foreach (var ability in spec_.floorAbilities)
				yield return ability.Load();
			foreach (var scene in spec_.sceneEffects)
				yield return scene.Load();
		}

		/// <summary>
		/// Places the floor model and its obstacles. False when the floor model is not loaded.
		/// </summary>
		public bool Instantiate(dmQuest quest)
		{
			var prefab = dmBundleManager.Get().GetPrefab("floor/", spec_.bundle, spec_.prefab);
			if (prefab == null)
			{
				dmDebug.LogError("floor prefab not found:" + spec_.bundle + "/" + spec_.prefab);
				return false;
			}
			var pos = quest.map.ChipPos2World(new dmChipPos(0, index_, 0)) + spec_.basePos;
			floorObject_ = Object.Instantiate(prefab, pos, Quaternion.identity);

			var elemset = dmElementDataSet.Get();
			foreach (var data in spec_.obstacles)
			{
				var elem = elemset.Find(data.elementNo);
				if (elem == null)
				{
					dmDebug.LogError("obstacle element not found:" + data.elementNo);
					continue;
				}
				var chipPos = new dmChipPos(data.chipPos.x, index_, data.chipPos.z);
				var rot = data.rot.HasValue ? Quaternion.Euler(data.rot.Value) : Quaternion.identity;
				float angle = data.rot.HasValue ? data.rot.Value.y : 0f;
				var obj = dmQuestChara.CreateObject(quest, dmCharacter.CreateObstacle(data), "model/", elem.bundle, elem.prefab, chipPos, rot, angle, null);
				if (obj == null)
					continue;
				obj.SetupObstacle(data);
				obstacles_.Add(obj);
			}
			missingMapDarty_ = true;
			return true;
		}

		public void ClearObject()
		{
			foreach (var obj in obstacles_)
			{
				if (obj != null)
					obj.ClearObject();
			}
			obstacles_.Clear();
			if (guideStone_ != null)
			{
				guideStone_.ClearObject();
				guideStone_ = null;
			}
			foreach (var a in abilities_)
				a.Clear();
			foreach (var s in sceneEffects_)
				s.Clear();
			if (floorObject_ != null)
			{
				Object.Destroy(floorObject_);
				floorObject_ = null;
			}
			charas_.Clear();
			if (charamap_ != null)
				System.Array.Clear(charamap_, 0, charamap_.Length);
			missingMaps_.Clear();
		}

		//---------------------------------------------------------------
		// 更新

		/// <summary>
		/// Per frame: the cell index from the units' current cells, the guide stone, the floor
		/// abilities and the scene effects.
		/// </summary>
		public void Update(dmQuest quest)
		{
			quest_ = quest;
			RebuildCharamap();

			if (guideStone_ != null)
			{
				guideStone_.Update(quest);
				if (guideStone_.finished)
				{
					guideStone_.ClearObject();
					guideStone_ = null;
				}
			}

			foreach (var a in abilities_)
				a.Update(quest, this);
			foreach (var s in sceneEffects_)
				s.Update(quest, this);
		}

		/// <summary>
		/// After every unit has moved this frame: units that were destroyed are dropped and the
		/// cell index is rebuilt, so the next frame starts from where the units now stand.
		/// </summary>
		public void LateUpdate()
		{
			charas_.RemoveAll(c => c == null);
			RebuildCharamap();
		}

		private void RebuildCharamap()
		{
			if (charamap_ == null)
				return;
			System.Array.Clear(charamap_, 0, charamap_.Length);
			foreach (var chara in charas_)
			{
				if (chara == null)
					continue;
				chara.ResetCharamap();
				chara.RegistCharamap(this);
			}
		}

		//---------------------------------------------------------------
		// キャラ登録

		public void RegistChara(dmQuestChara chara)
		{
			if (!charas_.Contains(chara))
				charas_.Add(chara);
			chara.ResetCharamap();
			chara.RegistCharamap(this);
		}

		/// <summary>
		/// Puts the unit first in the cell's stack; the unit keeps the previous first one as its
		/// next.
		/// </summary>
		public void RegistCharamapSub(dmQuestChara chara, dmChipPos pos)
		{
			if (!InGameField(pos))
				return;
			for (var c = charamap_[pos.x, pos.z]; c != null; c = c.nextchara(pos))
			{
				if (c == chara)
					return;
			}
			chara.SetCharamap(charamap_[pos.x, pos.z], pos);
			charamap_[pos.x, pos.z] = chara;
		}

		/// <summary>
		/// Takes the unit out of every cell stack it is in.
		/// </summary>
		public void UnregistCharamap(dmQuestChara chara)
		{
			if (charamap_ == null)
				return;
			for (int x = 0; x < spec_.size.x; x++)
			{
				for (int z = 0; z < spec_.size.z; z++)
				{
					var pos = new dmChipPos(x, index_, z);
					dmQuestChara prev = null;
					for (var c = charamap_[x, z]; c != null; c = c.nextchara(pos))
					{
						if (c != chara)
						{
							prev = c;
							continue;
						}
						var next = c.nextchara(pos);
						if (prev == null)
							charamap_[x, z] = next;
						else
							prev.SetCharamap(next, pos);
						break;
					}
				}
			}
			chara.ResetCharamap();
		}

		public dmQuestChara charamap(dmChipPos pos)
		{
			return charamap(pos.x, pos.z);
		}

		public dmQuestChara charamap(int x, int z)
		{
			if (charamap_ == null || !InGameField(x, z))
				return null;
			return charamap_[x, z];
		}

		//---------------------------------------------------------------
		// マス判定

		public bool InGameField(dmChipPos pos)
		{
			return InGameField(pos.x, pos.z);
		}

		public bool InGameField(int x, int z)
		{
			return x >= 0 && z >= 0 && x < spec_.size.x && z < spec_.size.z;
		}

		/// <summary>
		/// 進入可能マスか (not one of the layout's no-invasion cells).
		/// </summary>
		public bool CanInvasion(dmChipPos pos)
		{
			return CanInvasion(pos.x, pos.z);
		}

		public bool CanInvasion(int x, int z)
		{
			return InGameField(x, z) && !noInvasion_[x, z];
		}

		/// <summary>
		/// 召喚可能マスか: not a transporter's entrance or exit, not inside the gate, and no unit
		/// is walking into it.
		/// </summary>
		public bool CanSummon(dmChipPos pos)
		{
			if (!CanInvasion(pos))
				return false;
			if (quest_ != null && quest_.map.spec != null)
			{
				foreach (var trans in quest_.map.spec.transporters)
				{
					if ((trans.from.y == index_ && trans.from.x == pos.x && trans.from.z == pos.z) ||
						(trans.dest.y == index_ && trans.dest.x == pos.x && trans.dest.z == pos.z))
						return false;
				}
			}
			foreach (var c in charas_)
			{
				if (!IsAlive(c))
					continue;
				if (c.spec.type == dmElementData.ElementType.Gate && c.inChipSize(pos))
					return false;
				if (c.moveTarget.HasValue && c.moveTarget.Value != c.chipPos && c.moveTargetInChipSize(pos.x, pos.z))
					return false;
			}
			return true;
		}

		private static bool IsAlive(dmQuestChara c)
		{
			return c != null && c.state < dmQuestChara.State.Dead;
		}

		//---------------------------------------------------------------
		// 移動判定

		public bool CanMove(dmQuestChara chara, dmChipPos pos)
		{
			return CanMove(chara, pos, MoveAngle(chara, pos), false);
		}

		public bool CanMove(dmQuestChara chara, int x, int z)
		{
			return CanMove(chara, new dmChipPos(x, index_, z));
		}

		public bool CanMove(dmQuestChara chara, dmChipPos pos, bool canEntryObstacle)
		{
			return CanMove(chara, pos, MoveAngle(chara, pos), canEntryObstacle);
		}

		public bool CanMove(dmQuestChara chara, dmChipPos pos, float angle)
		{
			return CanMove(chara, pos, angle, false);
		}

		/// <summary>
		/// Whether the unit's footprint fits at pos facing angle: every cell on the field, open to
		/// it (flying and phantom units cross no-invasion cells), free of obstacles it cannot pass
		/// (phantoms pass all, flyers pass stationary ones, canEntryObstacle lets a wall-breaker
		/// step into breakable ones), of the gate, and of units it cannot share a cell with (only
		/// stackable units of one side share). Cells another unit is walking into count as taken.
		/// </summary>
		public bool CanMove(dmQuestChara chara, dmChipPos pos, float angle, bool canEntryObstacle)
		{
			bool ok = true;
			dmQuestChara.MakeChipSizeList(pos.x, index_, pos.z, chara.spec.chipSize, chara.spec.chipMax, angle, (x, y, z) =>
			{
				if (ok && !CanStand(chara, x, z, canEntryObstacle))
					ok = false;
			});
			return ok;
		}

		private static float MoveAngle(dmQuestChara chara, dmChipPos pos)
		{
			if (pos.x == chara.chipPos.x && pos.z == chara.chipPos.z)
				return chara.angle;
			return dmChipPos.DirToAngle(chara.chipPos.whereFromMe(new dmChipPos(pos.x, chara.chipPos.y, pos.z)));
		}

		private bool CanStand(dmQuestChara chara, int x, int z, bool canEntryObstacle)
		{
			if (!InGameField(x, z))
				return false;

			var move = chara.move;
			bool phantom = move != null && move.isPhantom;
			bool flight = move != null && move.isFlight;
			if (noInvasion_[x, z] && !phantom && !flight)
				return false;

			for (var c = charamap_[x, z]; c != null; c = c.nextchara(x, z))
			{
				if (c == chara || !IsAlive(c))
					continue;
				switch (c.spec.type)
				{
				case dmElementData.ElementType.Obstacle:
					if (phantom || (flight && c.spec.style == dmElementData.Style.Stationary))
						continue;
					if (canEntryObstacle && c.spec.canBroken)
						continue;
					return false;
				case dmElementData.ElementType.Gate:
					return false;
				case dmElementData.ElementType.Gimmick:
					if (c.spec.canStack)
						continue;
					return false;
				default:
					if (!CanShare(chara, c))
						return false;
					break;
				}
			}

			foreach (var c in charas_)
			{
				if (c == chara || !IsAlive(c) || !c.moveTarget.HasValue)
					continue;
				if (c.moveTarget.Value == c.chipPos || c.spec.type == dmElementData.ElementType.Obstacle)
					continue;
				if (c.moveTargetInChipSize(x, z) && !c.inChipSize(x, z) && !CanShare(chara, c))
					return false;
			}
			return true;
		}

		private static bool CanShare(dmQuestChara a, dmQuestChara b)
		{
			return a.spec.canStack && b.spec.canStack && a.side == b.side;
		}

		//---------------------------------------------------------------
		// 攻撃判定

		/// <summary>
		/// Whether one of the attack's abilities reaches cell tpos from the unit, facing any
		/// direction (or only its own when its facing is fixed).
		/// </summary>
		public bool CanAttack(dmQuestChara chara, dmAttackData attack, dmChipPos tpos)
		{
			if (attack == null)
				return false;
			foreach (var angle in AttackAngles(chara))
			{
				if (CanAttack(chara.GetAttackPos(angle), angle, attack.abilities, tpos))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Whether the attack reaches any cell of the target; with useMoveTarget, the cells of the
		/// place the target is walking to.
		/// </summary>
		public bool CanAttack(dmQuestChara chara, dmAttackData attack, dmQuestChara target, bool useMoveTarget = false)
		{
			if (target == null || target.floor != this)
				return false;
			bool hit = false;
			System.Action<int, int, int> check = (x, y, z) =>
			{
				if (!hit && CanAttack(chara, attack, new dmChipPos(x, index_, z)))
					hit = true;
			};
			if (useMoveTarget && target.moveTarget.HasValue)
				dmQuestChara.MakeChipSizeList(target.moveTarget.Value, target.spec.chipSize, target.spec.chipMax, target.angle, check);
			else
				target.ChipSizeList(check);
			return hit;
		}

		public bool CanAttack(dmChipPos attackPos, float angle, List<dmAbilityData> abilities, dmChipPos tpos)
		{
			if (abilities == null)
				return false;
			foreach (var ability in abilities)
			{
				if (InRange(attackPos, angle, ability, tpos.x, tpos.z))
					return true;
			}
			return false;
		}

		public bool CanAttack(dmChipPos attackPos, float angle, dmAbilityData ability, dmQuestChara target)
		{
			if (target == null || target.floor != this)
				return false;
			bool hit = false;
			target.ChipSizeList((x, y, z) =>
			{
				if (!hit && InRange(attackPos, angle, ability, x, z))
					hit = true;
			});
			return hit;
		}

		private static IEnumerable<float> AttackAngles(dmQuestChara chara)
		{
			if (chara.move != null && chara.move.isFixed)
				return new float[] { chara.angle };
			return ANGLES;
		}

		/// <summary>
		/// Whether cell (tx, tz) lies in the ability's range from attackPos facing angle. Floor- and
		/// map-wide abilities reach every cell; straight shots stop at an obstacle in between
		/// unless they pass walls.
		/// </summary>
		private bool InRange(dmChipPos attackPos, float angle, dmAbilityData ability, int tx, int tz)
		{
			if (ability == null)
				return false;
			if (ability.range == dmAbilityData.Range.Floor || ability.range == dmAbilityData.Range.Map)
				return true;
			var list = ability.ListupRange(angle);
			if (list == null)
				return false;
			foreach (var off in list)
			{
				if (attackPos.x + off.x == tx && attackPos.z + off.z == tz)
					return ability.isWallThrough || !IsBlockedLine(attackPos, tx, tz);
			}
			return false;
		}

		/// <summary>
		/// True when an obstacle stands strictly between from and (tx, tz) on a straight row or
		/// column.
		/// </summary>
		private bool IsBlockedLine(dmChipPos from, int tx, int tz)
		{
			if (from.x == tx && from.z != tz)
			{
				int step = tz > from.z ? 1 : -1;
				for (int z = from.z + step; z != tz; z += step)
				{
					if (HasObstacle(tx, z)) return true;
				}
			}
			else if (from.z == tz && from.x != tx)
			{
				int step = tx > from.x ? 1 : -1;
				for (int x = from.x + step; x != tx; x += step)
				{
					if (HasObstacle(x, tz)) return true;
				}
			}
			return false;
		}

		private bool HasObstacle(int x, int z)
		{
			for (var c = charamap(x, z); c != null; c = c.nextchara(x, z))
			{
				if (IsAlive(c) && c.spec.type == dmElementData.ElementType.Obstacle)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Calls back for every unit the ability reaches from pos facing angle, nearest first
		/// (floor-wide: this floor's units by distance; map-wide: every floor's). Each unit is
		/// called once, only if it is a target of the ability (tags checked when useContainTags).
		/// A single-target ability stops at the first; a callback returning false stops the rest.
		/// </summary>
		public void ListupAttackTarget(dmQuest quest, dmQuestChara chara, dmChipPos pos, float angle, dmAbilityData ability, bool useContainTags, AttackTargetCall call)
		{
			var done = new HashSet<int>();
			System.Func<dmQuestChara, bool> visit = (c) =>
			{
				if (!IsAlive(c) || done.Contains(c.objectNo))
					return true;
				if (!dmQuestChara.IsTarget(ability, c, useContainTags))
					return true;
				done.Add(c.objectNo);
				if (call != null && !call(c))
					return false;
				return ability.target != dmAbilityData.Target.One;
			};

			if (ability.range == dmAbilityData.Range.Floor || ability.range == dmAbilityData.Range.Map)
			{
				var list = new List<dmQuestChara>();
				if (ability.range == dmAbilityData.Range.Map)
				{
					foreach (var floor in quest.map.floors)
						list.AddRange(floor.charas);
				}
				else
					list.AddRange(charas_);
				list.Sort((a, b) => dmQuestChara.Distance(pos, a.chipPos) - dmQuestChara.Distance(pos, b.chipPos));
				foreach (var c in list)
				{
					if (!visit(c))
						return;
				}
				return;
			}

			var range = ability.ListupRange(angle);
			if (range == null)
				return;
			range.Sort(dmAbilityData.SortOrder(angle));
			foreach (var off in range)
			{
				int x = pos.x + off.x;
				int z = pos.z + off.z;
				if (!InGameField(x, z))
					continue;
				if (!ability.isWallThrough && IsBlockedLine(pos, x, z))
					continue;
				var cell = new List<dmQuestChara>();
				for (var c = charamap_[x, z]; c != null; c = c.nextchara(x, z))
					cell.Add(c);
				foreach (var c in cell)
				{
					if (!visit(c))
						return;
				}
			}
		}

		/// <summary>
		/// Whether the ability would reach any of its targets from pos facing angle.
		/// </summary>
		public bool HasAttackTarget(dmQuest quest, dmQuestChara chara, dmChipPos pos, float angle, dmAbilityData ability)
		{
			bool found = false;
			ListupAttackTarget(quest, chara, pos, angle, ability, true, (c) =>
			{
				found = true;
				return false;
			});
			return found;
		}

		/// <summary>
		/// The cells from which a single-cell unit facing one of the four directions reaches a
		/// cell of the target with the ability, limited to cells the mover could stand on. Null
		/// for floor- and map-wide abilities, which reach from anywhere.
		/// </summary>
		public HashSet<dmChipPos> ListupAttackablePosition(dmQuest quest, dmMoveAttr move, dmQuestChara target, dmAbilityData ability)
		{
			if (ability == null || target == null)
				return null;
			if (ability.range == dmAbilityData.Range.Floor || ability.range == dmAbilityData.Range.Map)
				return null;

			bool phantom = move != null && move.isPhantom;
			bool flight = move != null && move.isFlight;
			var ret = new HashSet<dmChipPos>();
			target.ChipSizeList((tx, ty, tz) =>
			{
				foreach (var angle in ANGLES)
				{
					var range = ability.ListupRange(angle);
					if (range == null)
						continue;
					foreach (var off in range)
					{
						int x = tx - off.x;
						int z = tz - off.z;
						if (!InGameField(x, z))
							continue;
						if (noInvasion_[x, z] && !phantom && !flight)
							continue;
						if (!phantom && HasObstacle(x, z) && !(flight && AllStationary(x, z)))
							continue;
						var p = new dmChipPos(x, index_, z);
						if (!ability.isWallThrough && IsBlockedLine(p, tx, tz))
							continue;
						ret.Add(p);
					}
				}
			});
			return ret;
		}

		private bool AllStationary(int x, int z)
		{
			for (var c = charamap(x, z); c != null; c = c.nextchara(x, z))
			{
				if (IsAlive(c) && c.spec.type == dmElementData.ElementType.Obstacle && c.spec.style != dmElementData.Style.Stationary)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Number of living units of the side within range cells (Chebyshev) of pos.
		/// </summary>
		public int CountTargetChara(dmQuest quest, dmChipPos pos, int range, int side)
		{
			int count = 0;
			foreach (var c in charas_)
			{
				if (!IsAlive(c) || c.side != side)
					continue;
				if (dmQuestChara.Distance(pos, c.chipPos) <= range)
					count++;
			}
			return count;
		}

		//---------------------------------------------------------------
		// 経路探索

		/// <summary>
		/// One route search: the cost map from the start over this floor. A step costs 1 plus the
		/// costs of the footprint cells entered: breakable obstacles BROKEN_COST for wall-breakers,
		/// the other side's gimmicks by intelligence, other units STACK_COST in CharaStack mode.
		/// </summary>
		private class RouteSearch
		{
			public int[,] weight;
			public dmChipPos[,] prev;
		}

		private struct RouteParam
		{
			public RouteMode mode;
			public int objNo;
			public int side;
			public dmElementData.Intelligent intelligent;
			public bool phantom;
			public bool flight;
			public bool transporter;
			public bool canBroken;
			public bool canStack;
			public dmChipPos chipSize;
			public HashSet<int> ignore;
		}

		public dmChipPos CalcRoute(dmQuest quest, RouteMode mode, int objNo, int side, dmElementData.Intelligent intelligent, bool phantom, bool flight, bool transporter, bool canBroken, bool canStack, dmChipPos chipSize, dmChipPos from, dmChipPos dest)
		{
			int weight;
			return CalcRoute(out weight, quest, mode, objNo, side, intelligent, phantom, flight, transporter, canBroken, canStack, chipSize, from, dest, 0);
		}

		/// <summary>
		/// The next cell to step to from from toward dest, with the route's total cost in weight
		/// (-1 and from itself when dest cannot be reached). ignoreObjNo names a unit (the one to
		/// attack) whose cells cost nothing.
		/// </summary>
		public dmChipPos CalcRoute(out int weight, dmQuest quest, RouteMode mode, int objNo, int side, dmElementData.Intelligent intelligent, bool phantom, bool flight, bool transporter, bool canBroken, bool canStack, dmChipPos chipSize, dmChipPos from, dmChipPos dest, int ignoreObjNo)
		{
			var p = MakeParam(mode, objNo, side, intelligent, phantom, flight, transporter, canBroken, canStack, chipSize);
			if (ignoreObjNo != 0)
				p.ignore.Add(ignoreObjNo);

			weight = WEIGHT_NONE;
			if (!InGameField(from) || !InGameField(dest))
				return from;
			if (from.x == dest.x && from.z == dest.z)
			{
				weight = 0;
				return from;
			}

			var search = Search(p, from);
			weight = search.weight[dest.x, dest.z];
			if (weight == WEIGHT_BLOCK || weight == WEIGHT_NONE)
			{
				weight = WEIGHT_NONE;
				return from;
			}

			// Walks back from dest to the cell right after from.
			var step = new dmChipPos(dest.x, from.y, dest.z);
			while (true)
			{
				var back = search.prev[step.x, step.z];
				if (back.x == from.x && back.z == from.z)
					break;
				step = new dmChipPos(back.x, from.y, back.z);
			}
			return step;
		}

		/// <summary>
		/// Runs the route search from from and hands the cost map to call: WEIGHT_BLOCK for cells
		/// the unit cannot enter, WEIGHT_NONE for cells it cannot reach, the cost otherwise.
		/// The units in ignore (the ones looked for) do not stand in the way.
		/// </summary>
		public void CalcRoute(dmQuest quest, RouteMode mode, int objNo, int side, dmElementData.Intelligent intelligent, bool phantom, bool flight, bool transporter, bool canBroken, bool canStack, dmChipPos chipSize, dmChipPos from, System.Action<int[,]> call, IEnumerable<dmQuestChara> ignore = null)
		{
			var p = MakeParam(mode, objNo, side, intelligent, phantom, flight, transporter, canBroken, canStack, chipSize);
			if (ignore != null)
			{
				foreach (var c in ignore)
					p.ignore.Add(c.objectNo);
			}
			var search = Search(p, from);
			if (call != null)
				call(search.weight);
		}

		private static RouteParam MakeParam(RouteMode mode, int objNo, int side, dmElementData.Intelligent intelligent, bool phantom, bool flight, bool transporter, bool canBroken, bool canStack, dmChipPos chipSize)
		{
			RouteParam p;
			p.mode = mode;
			p.objNo = objNo;
			p.side = side;
			p.intelligent = intelligent;
			p.phantom = phantom;
			p.flight = flight;
			p.transporter = transporter;
			p.canBroken = canBroken;
			p.canStack = canStack;
			p.chipSize = chipSize;
			p.ignore = new HashSet<int>();
			return p;
		}

		/// <summary>
		/// Dijkstra over the floor's cells from start.
		/// </summary>
		private RouteSearch Search(RouteParam p, dmChipPos start)
		{
			int sx = spec_.size.x;
			int sz = spec_.size.z;
			var search = new RouteSearch();
			search.weight = new int[sx, sz];
			search.prev = new dmChipPos[sx, sz];
			var enter = new int[sx, sz];
			var done = new bool[sx, sz];

			for (int x = 0; x < sx; x++)
			{
				for (int z = 0; z < sz; z++)
				{
					enter[x, z] = EnterCost(p, x, z);
					search.weight[x, z] = (enter[x, z] == WEIGHT_BLOCK) ? WEIGHT_BLOCK : WEIGHT_NONE;
				}
			}
			if (!InGameField(start))
				return search;
			search.weight[start.x, start.z] = 0;

			var transporters = new List<dmQuestData.dmTransporterData>();
			if (p.transporter && quest_ != null && quest_.map.spec != null)
			{
				foreach (var t in quest_.map.spec.transporters)
				{
					if (t.from.y == index_ && t.dest.y == index_ && InGameField(t.from) && InGameField(t.dest))
						transporters.Add(t);
				}
			}

			var next = new List<dmChipPos>(5);
			while (true)
			{
				// The reached, unsettled cell with the smallest cost.
				int bx = -1, bz = -1, best = int.MaxValue;
				for (int x = 0; x < sx; x++)
				{
					for (int z = 0; z < sz; z++)
					{
						int w = search.weight[x, z];
						if (done[x, z] || w == WEIGHT_NONE || w == WEIGHT_BLOCK)
							continue;
						if (w < best)
						{
							best = w;
							bx = x;
							bz = z;
						}
					}
				}
				if (bx < 0)
					break;
				done[bx, bz] = true;

				next.Clear();
				next.Add(new dmChipPos(bx + 1, index_, bz));
				next.Add(new dmChipPos(bx - 1, index_, bz));
				next.Add(new dmChipPos(bx, index_, bz + 1));
				next.Add(new dmChipPos(bx, index_, bz - 1));
				foreach (var t in transporters)
				{
					if (t.from.x == bx && t.from.z == bz)
						next.Add(new dmChipPos(t.dest.x, index_, t.dest.z));
				}

				foreach (var n in next)
				{
					if (!InGameField(n) || done[n.x, n.z])
						continue;
					int cost = FootprintCost(p, enter, n);
					if (cost == WEIGHT_BLOCK)
						continue;
					int w = best + 1 + cost;
					int cur = search.weight[n.x, n.z];
					if (cur == WEIGHT_BLOCK && enter[n.x, n.z] == WEIGHT_BLOCK)
						continue;
					if (cur == WEIGHT_NONE || cur == WEIGHT_BLOCK || w < cur)
					{
						search.weight[n.x, n.z] = w;
						search.prev[n.x, n.z] = new dmChipPos(bx, index_, bz);
					}
				}
			}
			return search;
		}

		/// <summary>
		/// The cost of standing with the anchor at pos: the sum over the footprint, or blocked.
		/// </summary>
		private int FootprintCost(RouteParam p, int[,] enter, dmChipPos pos)
		{
			int maxsize = System.Math.Max(p.chipSize.x, p.chipSize.z);
			if (maxsize <= 1)
				return enter[pos.x, pos.z];
			int total = 0;
			dmQuestChara.MakeChipSizeList(pos, p.chipSize, maxsize, 0f, (x, y, z) =>
			{
				if (total == WEIGHT_BLOCK)
					return;
				if (!InGameField(x, z) || enter[x, z] == WEIGHT_BLOCK)
					total = WEIGHT_BLOCK;
				else
					total += enter[x, z];
			});
			return total;
		}

		private int EnterCost(RouteParam p, int x, int z)
		{
			if (noInvasion_[x, z] && !p.phantom && !p.flight)
				return WEIGHT_BLOCK;

			int cost = 0;
			for (var c = charamap_[x, z]; c != null; c = c.nextchara(x, z))
			{
				if (c.objectNo == p.objNo || !IsAlive(c) || p.ignore.Contains(c.objectNo))
					continue;
				switch (c.spec.type)
				{
				case dmElementData.ElementType.Obstacle:
					if (p.phantom || (p.flight && c.spec.style == dmElementData.Style.Stationary))
						break;
					if (p.canBroken && c.spec.canBroken)
					{
						cost += dmFloorData.dmObstacleData.BROKEN_COST;
						break;
					}
					return WEIGHT_BLOCK;
				case dmElementData.ElementType.Gate:
					return WEIGHT_BLOCK;
				case dmElementData.ElementType.Gimmick:
					if (c.side != p.side)
						cost += dmQuestChara.GimmickThroughCost(p.intelligent);
					break;
				default:
					if (p.mode == RouteMode.CharaStack && !(p.canStack && c.spec.canStack && c.side == p.side))
						cost += STACK_COST;
					break;
				}
			}
			return cost;
		}

		/// <summary>
		/// Keeps a detour going: the cell one step further in the detour's direction (offset),
		/// if the unit can move there.
		/// </summary>
		public bool CalcStraightRoute(out dmChipPos straight, dmQuest quest, dmQuestChara chara, dmChipPos offset)
		{
			straight = chara.chipPos;
			if (offset.x == 0 && offset.z == 0)
				return false;
			var next = new dmChipPos(chara.chipPos.x + System.Math.Sign(offset.x), chara.chipPos.y, chara.chipPos.z + System.Math.Sign(offset.z));
			if (!InGameField(next) || !CanMove(chara, next))
				return false;
			straight = next;
			return true;
		}

		/// <summary>
		/// A wrong turn for a unit that misjudges its route: a random neighbour it can move to
		/// other than the right next cell (end) and the way it came (against succRoute).
		/// </summary>
		public bool CalcMissRoute(out dmChipPos missroute, dmQuest quest, dmQuestChara chara, dmChipPos dest, dmChipPos end, dmChipPos succRoute)
		{
			missroute = chara.chipPos;
			var back = chara.chipPos - succRoute;
			var candidates = new List<dmChipPos>();
			for (int dir = (int)dmChipPos.Dir.Down; dir <= (int)dmChipPos.Dir.Right; dir++)
			{
				var p = dmChipPos.Step(chara.chipPos, (dmChipPos.Dir)dir, 1);
				if (p == end || (!succRoute.isZero && p == back))
					continue;
				if (!InGameField(p) || !CanMove(chara, p))
					continue;
				candidates.Add(p);
			}
			if (candidates.Count == 0)
				return false;
			missroute = candidates[Random.Range(0, candidates.Count)];
			return true;
		}

		//---------------------------------------------------------------
		// 迷子時の目標

		public void InitTargetAtRouteMissing(dmQuest quest)
		{
			quest_ = quest;
			missingMaps_.Clear();
			missingMapDarty_ = false;
		}

		/// <summary>
		/// The layout changed (a wall was put up or broken): the goal maps are built again on next
		/// use.
		/// </summary>
		public void SetDartyRouteMissingMap()
		{
			missingMapDarty_ = true;
		}

		/// <summary>
		/// Where a unit without a route to its goal heads instead: of the cells it can reach
		/// through other units, the one closest to its side's goal by walking distance over the
		/// layout (or by straight distance where the goal cannot be walked to), nearest first on a
		/// tie.
		/// </summary>
		public dmChipPos GetTargetAtRouteMissing(dmQuestChara chara)
		{
			if (missingMapDarty_)
			{
				missingMaps_.Clear();
				missingMapDarty_ = false;
			}
			var goal = SideGoal(chara.side);
			int[,] goalMap;
			if (!missingMaps_.TryGetValue(chara.side, out goalMap))
			{
				var gp = MakeParam(RouteMode.CharaThrough, 0, chara.side, dmElementData.Intelligent.Hight, false, false, false, false, false, new dmChipPos(1, 1));
				goalMap = Search(gp, goal).weight;
				missingMaps_[chara.side] = goalMap;
			}

			var move = chara.move;
			var p = MakeParam(RouteMode.CharaThrough, chara.objectNo, chara.side, chara.spec.intelligent,
				move != null && move.isPhantom, move != null && move.isFlight, move != null && move.isTransporter,
				chara.attackData != null && chara.attackData.canBrokenObstacle, chara.spec.canStack, chara.spec.chipSize);
			var mine = Search(p, chara.chipPos).weight;

			var best = chara.chipPos;
			long bestScore = long.MaxValue;
			for (int x = 0; x < spec_.size.x; x++)
			{
				for (int z = 0; z < spec_.size.z; z++)
				{
					int w = mine[x, z];
					if (w == WEIGHT_NONE || w == WEIGHT_BLOCK)
						continue;
					int g = goalMap[x, z];
					long toGoal = (g == WEIGHT_NONE || g == WEIGHT_BLOCK)
						? 1000000L + dmQuestChara.Distance(new dmChipPos(x, index_, z), goal)
						: g;
					long score = toGoal * 10000L + w;
					if (score < bestScore)
					{
						bestScore = score;
						best = new dmChipPos(x, index_, z);
					}
				}
			}
			return best;
		}

		/// <summary>
		/// The side's goal on this floor: the map's common target when it is on this floor,
		/// otherwise the transporter leading toward it, otherwise the same cell on this floor.
		/// </summary>
		private dmChipPos SideGoal(int side)
		{
			var map = quest_.map;
			var goal = map.CommonTargetBySide(side);
			if (goal.y != index_)
			{
				var trans = map.CalcTransporter(index_, goal.y);
				goal = (trans != null) ? trans.from : new dmChipPos(goal.x, index_, goal.z);
			}
			goal.x = Mathf.Clamp(goal.x, 0, spec_.size.x - 1);
			goal.z = Mathf.Clamp(goal.z, 0, spec_.size.z - 1);
			return goal;
		}

		//---------------------------------------------------------------
		// 導き石

		public void CreateGuideStone(dmQuest quest, dmChipPos pos, float limitTime)
		{
			if (guideStone_ != null)
				guideStone_.ClearObject();
			guideStone_ = dmGuideStone.Create(quest, pos, limitTime);
		}

		//---------------------------------------------------------------
		// フロアアビリティ

		/// <summary>
		/// A floor ability in play: Entry fires when a unit steps onto its cell, Periodic every
		/// period seconds; both only while its trigger (if any) holds, and never again once its
		/// finish trigger holds. Its map effect shows while it is active, removed after removeTime
		/// when one is set.
		/// </summary>
		private class FloorAbilityState
		{
			dmFloorData.dmFloorAbility spec_;
			HashSet<int> onCell_ = new HashSet<int>();
			float nextTime_ = -1f;
			bool finished_;
			GameObject mapEffect_;
			float effectEnd_ = -1f;

			public FloorAbilityState(dmFloorData.dmFloorAbility spec)
			{
				spec_ = spec;
			}

			public void Update(dmQuest quest, dmFloor floor)
			{
				if (finished_)
					return;
				if (spec_.finish != null && quest.CheckTrigger(null, spec_.finish))
				{
					finished_ = true;
					Clear();
					return;
				}

				var pos = spec_.pos.HasValue ? new dmChipPos(spec_.pos.Value.x, floor.index, spec_.pos.Value.z) : new dmChipPos(0, floor.index, 0);
				ShowEffect(quest, floor, pos);
				if (mapEffect_ != null && effectEnd_ >= 0f && quest.time >= effectEnd_)
				{
					Object.Destroy(mapEffect_);
					mapEffect_ = null;
				}

				switch (spec_.awakeTiming)
				{
				case dmFloorData.dmFloorAbility.AwakeTiming.Entry:
					{
						var now = new HashSet<int>();
						for (var c = floor.charamap(pos); c != null; c = c.nextchara(pos))
						{
							if (!IsAlive(c))
								continue;
							now.Add(c.objectNo);
							if (!onCell_.Contains(c.objectNo))
								Awake(quest, pos);
						}
						onCell_ = now;
					}
					break;
				case dmFloorData.dmFloorAbility.AwakeTiming.Periodic:
					if (nextTime_ < 0f)
						nextTime_ = quest.time + spec_.period;
					if (quest.time >= nextTime_)
					{
						Awake(quest, pos);
						nextTime_ = quest.time + Mathf.Max(spec_.period, 0.1f);
					}
					break;
				}
			}

			void Awake(dmQuest quest, dmChipPos pos)
			{
				if (spec_.trigger != null && !quest.CheckTrigger(null, spec_.trigger))
					return;
				bool awaked = false;
				foreach (var ability in spec_.abilities)
					awaked = quest.AwakeAbility(ability, spec_.level, spec_.level, pos, spec_.angle, spec_.hiteffect) || awaked;
				if (awaked && spec_.seClip != null)
					quest.se.PlayAttack(spec_.seClip);
			}

			void ShowEffect(dmQuest quest, dmFloor floor, dmChipPos pos)
			{
				if (mapEffect_ != null || effectEnd_ >= 0f || spec_.mapeffect == null)
					return;
				var prefab = dmBundleManager.Get().GetPrefab(spec_.mapeffect);
				if (prefab == null)
					return;
				mapEffect_ = Object.Instantiate(prefab, quest.map.ChipPos2World(pos), Quaternion.Euler(0f, spec_.angle, 0f));
				effectEnd_ = (spec_.removeTime >= 0f) ? quest.time + spec_.removeTime : float.MaxValue;
			}

			public void Clear()
			{
				if (mapEffect_ != null)
				{
					Object.Destroy(mapEffect_);
					mapEffect_ = null;
				}
				onCell_.Clear();
			}
		}

		/// <summary>
		/// A scene effect in play: shown when its trigger holds (once, or again every period
		/// seconds when not once), removed after removeTime when one is set, and for good once its
		/// finish trigger holds.
		/// </summary>
		private class SceneEffectState
		{
			dmFloorData.dmSceneEffect spec_;
			GameObject effect_;
			float effectEnd_ = -1f;
			float nextTime_ = -1f;
			bool played_;
			bool finished_;

			public SceneEffectState(dmFloorData.dmSceneEffect spec)
			{
				spec_ = spec;
			}

			public void Update(dmQuest quest, dmFloor floor)
			{
				if (finished_)
					return;
				if (spec_.finish != null && quest.CheckTrigger(null, spec_.finish))
				{
					finished_ = true;
					Clear();
					return;
				}
				if (effect_ != null && effectEnd_ >= 0f && quest.time >= effectEnd_)
				{
					Object.Destroy(effect_);
					effect_ = null;
				}
				if (played_ && (spec_.once || quest.time < nextTime_))
					return;
				if (spec_.trigger == null || !quest.CheckTrigger(null, spec_.trigger))
					return;

				played_ = true;
				nextTime_ = quest.time + Mathf.Max(spec_.period, 0.1f);
				if (effect_ == null)
				{
					var prefab = dmBundleManager.Get().GetPrefab(spec_.resource);
					if (prefab != null)
					{
						var pos = quest.map.ChipPos2World(new dmChipPos(0, floor.index, 0)) + floor.spec.basePos;
						effect_ = Object.Instantiate(prefab, pos, Quaternion.identity);
					}
				}
				effectEnd_ = (spec_.removeTime >= 0f) ? quest.time + spec_.removeTime : -1f;
				if (spec_.seClip != null)
					quest.se.PlayAttack(spec_.seClip);
			}

			public void Clear()
			{
				if (effect_ != null)
				{
					Object.Destroy(effect_);
					effect_ = null;
				}
			}
		}
	}
}
