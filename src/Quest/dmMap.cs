/*
 * Loads and builds a quest map from its degree spec. LoadMapData streams the asset bundles and
 * models and creates one dmFloor per spec floor. Instantiate then places the floors, the gate and
 * the auto-loaded prefabs in the scene. A table of the shortest transporter chain between every
 * pair of floors is built before loading, and CalcTransporter reads it later. ClearObject tears
 * everything down and resets the fields, so the map can be loaded again.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace Quest {

	public class dmMap {
		public bool loaded;

		public dmQuestData.dmDegreeData spec;

		public List<dmFloor> floors = new List<dmFloor>();
		public dmQuestChara gate;

		/// <summary>
		/// Character map slot the floors use this frame; Update alternates it between 0 and 1, and
		/// charamapNext holds the other slot.
		/// </summary>
		public int charamapIndex;
		public int charamapNext = 1;

		/// <summary>
		/// Objects spawned from spec.autoload in Instantiate, kept so ClearObject can destroy them.
		/// </summary>
		private List<GameObject> autoload = new List<GameObject>();

		private static readonly dmChipPos CommonTargetByFriend = new dmChipPos(0, 0, 4);

		/// <summary>
		/// Cell values in transporterMap_: -1 marks a floor's own cell, reached by walking, and -2
		/// marks a floor that no transporter chain reaches. Any other value is a transporter index.
		/// </summary>
		const int TRANSPORTER_ROUTE_WALK_VALUE = -1;
		const int TRANSPORTER_ROUTE_NOINVASION_VALUE = -2;
		const int TRANSPORTER_ROUTE_ENDPOINT_VALUE = 999999;
		/// <summary>
		/// Indexed [source floor, destination floor]; holds the first transporter to take from the
		/// source on the shortest chain.
		/// </summary>
		private int[,] transporterMap_;

		/// <summary>
		/// Queue entry for the search: start is the chain's first transporter, index the one being
		/// followed now, and weight the number of transporters used so far.
		/// </summary>
		private struct TransporterWeightItem{
			public int start;//開始点
			public int index;//指定地
			public int weight;//加重値
			public TransporterWeightItem(int start, int index, int weight){
				this.start = start;
				this.weight = weight;
				this.index = index;
			}
		}

		/// <summary>
		/// Number of loading steps for progress: one per floor bundle, one for the combined list,
		/// one for a gate, and one per wave enemy and per helper. For example, 2 floors, a gate,
		/// waves of 3 and 2 enemies and 1 helper give 2+1+1+5+1 = 10.
		/// </summary>
		public int loadDataCount(dmQuest quest, dmQuestData.dmDegreeData spec) {
			int count = 0;
			count += spec.floors.Count;
			count += 1;
			if (spec.gate != null) {
				count += 1;
			}
			foreach (dmQuestData.dmWaveData waveSpec in spec.waves) {
				count += waveSpec.enemies.Count;
			}
			count += spec.helpCharas.Count;
			return count;
		}

		/// <summary>
		/// Any failure is recorded in dmPlayer.Instance.error and ends loading early, leaving
		/// loaded false.
		/// </summary>
		public IEnumerator LoadMapData(dmQuest quest, dmQuestData.dmDegreeData spec) {
			this.spec = spec;

			SetupTransporterMap();

			yield return dmBundleManager.Get().LoadCommon((r, m) => {
				if (!r) {
					dmDebug.Pop("load bundle failed\n" + m);
					dmPlayer.Instance.error = dmPlayer.Error.Network;
					dmPlayer.Instance.errorMessage = m;
				}
			});
			if (dmPlayer.Instance.error != dmPlayer.Error.None) {
				yield break;
			}

			// Every floor bundle is requested even after one fails; the error is checked once the
			// loop ends.
			for (int i = 0; i < spec.floors.Count; i++) {
				yield return dmBundleManager.Get().LoadBundle("floor/", spec.floors[i].bundle, (s, n, u, r, m) => {
					if (!r) {
						dmDebug.Pop("load bundle failed\n" + s + "/" + n);
						dmPlayer.Instance.error = dmPlayer.Error.Network;
						dmPlayer.Instance.errorMessage = m;
					}
				});
				quest.UpdateLoadProgress();
			}
			if (dmPlayer.Instance.error != dmPlayer.Error.None) {
				yield break;
			}

			List<dmBundleManager.Item> bundles = MakeLoadBundleList();

			yield return dmBundleManager.Get().LoadList(bundles);
			quest.UpdateLoadProgress();
			// Obstacle models are queued, then each floor is set up and loaded in turn, so
			// floors[i] matches spec.floors[i].
			for (int i = 0; i < spec.floors.Count; i++) {
				foreach (var ob in spec.floors[i].obstacles) {
					var elementSpec = dmElementDataSet.Get().Find(ob.elementNo);
					quest.asyncLoadManager.LoadModel(elementSpec, 0, true, true, true, false);
				}
				floors.Add(new dmFloor());
				floors[i].Setup(quest, spec, spec.floors[i], i);
				yield return floors[i].Load(quest);
			}

			dmElementDataSet elemset = dmElementDataSet.Get();
			if (spec.gate != null) {
				var elemSpec = elemset.Find(spec.gate.elementNo);
				if (elemSpec != null) {
					quest.asyncLoadManager.LoadModel(elemSpec, 0, true, true);
				}
				else {
					// Progress still advances when the gate's element is not found, so the gate's
					// counted step is not lost.
					quest.UpdateLoadProgress();
				}
			}
			// Enemy models are queued without waiting, while the helper models below are loaded
			// one by one.
			foreach (var waveSpec in spec.waves) {
				foreach (var enemySpec in waveSpec.enemies) {
					var elemSpec = elemset.Find(enemySpec.elementNo);
					quest.asyncLoadManager.LoadModel(elemSpec, 0, true, true);
				}
			}
			foreach (var helper in spec.helpCharas) {
				var elemSpec = elemset.Find(helper.elementNo);
				yield return dmBundleManager.Get().LoadCharaModel(elemSpec, helper.maten, true, true);
				quest.UpdateLoadProgress();
			}
			loaded = true;
		}

		/// <summary>
		/// Collects the floor bundles, the auto-load bundles with no folder prefix, and a fixed set
		/// of shared model, effect and sound bundles.
		/// </summary>
		private List<dmBundleManager.Item> MakeLoadBundleList() {
			var bundles = new List<dmBundleManager.Item>();
			foreach (var bundle in spec.bundle) {
				bundles.Add(new dmBundleManager.Item("floor/", bundle, (string)null));
			}
			foreach (var item in spec.autoload) {
				bundles.Add(new dmBundleManager.Item(string.Empty, item.bundle, item.prefab));
			}
			bundles.Add(new dmBundleManager.Item("model/", "circle", (string)null));
			bundles.Add(new dmBundleManager.Item("effect/", "hit", (string)null));
			bundles.Add(new dmBundleManager.Item("effect/", "lifecycle", (string)null));
			bundles.Add(new dmBundleManager.Item("effect/", "buff", (string)null));
			bundles.Add(new dmBundleManager.Item("effect/", "bufficon", (string)null));
			bundles.Add(new dmBundleManager.Item("effect/", "realtimeevolve", (string)null));
			bundles.Add(new dmBundleManager.Item("se/", "quest", (string)null));
			return bundles;
		}

		/// <summary>
		/// Returns false at the first failing floor, leaving later floors, the gate and auto-loaded
		/// objects uncreated.
		/// </summary>
		public bool Instantiate(dmQuest quest) {
			foreach (dmFloor floor in floors) {
				if (!floor.Instantiate(quest)) {
					return false;
				}
			}
			if (quest.map.spec.gate != null) {
				var data = quest.map.spec.gate;
				Quaternion rot = Quaternion.identity;
				float lotate = 0.0f;
				if (data.rot.HasValue) {
					lotate = data.rot.Value;
					rot = Quaternion.Euler(0, data.rot.Value, 0);
				}
				var elemspec = dmElementDataSet.Get().Find(data.elementNo);
				gate = dmQuestChara.CreateObject(quest, dmCharacter.CreateGate(data), "model/", elemspec.bundle, elemspec.prefab,
						data.pos, rot, lotate, null);
				gate.SetupGate(data);
			}

			foreach (var item in spec.autoload) {
				var prefab = dmBundleManager.Get().GetPrefab(string.Empty, item.bundle, item.prefab);
				GameObject go = null;
				// An item is placed at a converted chip position, at a world position, or under
				// the UI canvas; any other kind creates nothing and is not tracked.
				switch (item.poskind) {
				case dmQuestData.AutoLoadItem.PosKind.ChipPos:
					{
						var chippos = ChipPos2World(item.chippos);
						go = GameObject.Instantiate(prefab, chippos, Quaternion.identity);
					}
					break;
				case dmQuestData.AutoLoadItem.PosKind.WorldPos:
					go = GameObject.Instantiate(prefab, item.pos, Quaternion.identity);
					break;
				case dmQuestData.AutoLoadItem.PosKind.Canvas:
					go = GameObject.Instantiate(prefab, quest.uiCanvas.GetComponent<RectTransform>());
					break;
				}
				if (go != null) {
					autoload.Add(go);
				}
			}
			return true;
		}

		public void InitTargetAtRouteMissing(dmQuest quest) {
			foreach (var floor in floors) {
				floor.InitTargetAtRouteMissing(quest);
			}
		}

		private void SetMeasureAbilities(dmQuest quest, List<dmAbilityData> abilities) {
			foreach (var ability in abilities) {
				if (ability.trigger != null) {
					quest.SetMeasureTrigger(ability.trigger);
				}
			}
		}

		/// <summary>
		/// On the first call after load, the floors see index 1 and next 0, then 0 and 1, and so
		/// on.
		/// </summary>
		public void Update(dmQuest quest) {
			if (charamapIndex == 0) {
				charamapIndex = 1;
				charamapNext = 0;
			}
			else {
				charamapIndex = 0;
				charamapNext = 1;
			}
			foreach (var floor in floors) {
				floor.Update(quest);
			}
		}

		/// <summary>
		/// x is negated, y is divided by 100 and negated to give the floor, and z is kept. World
		/// (-3, -200, 5) gives chip (3, 2, 5), and small offsets such as 0.05 round away.
		/// </summary>
		public void World2ChipPos(Vector3 worldpos, ref dmChipPos chippos) {
			chippos.x = Mathf.RoundToInt(-worldpos.x);
			chippos.y = Mathf.RoundToInt(worldpos.y / 100f) * -1;
			chippos.z = Mathf.RoundToInt(worldpos.z);
		}

		/// <summary>
		/// Chip (3, 2, 5) gives world (-3, -200, 5), so each floor sits 100 units below the one
		/// before.
		/// </summary>
		public void ChipPos2World(dmChipPos chippos, ref Vector3 worldpos) {
			worldpos.x = -chippos.x;
			worldpos.y = chippos.y * -100;
			worldpos.z = chippos.z;
		}

		public dmChipPos World2ChipPos(Vector3 worldpos) {
			dmChipPos chippos = new dmChipPos();
			World2ChipPos(worldpos, ref chippos);
			return chippos;
		}

		public Vector3 ChipPos2World(dmChipPos chippos) {
			Vector3 worldpos = new Vector3();
			ChipPos2World(chippos, ref worldpos);
			return worldpos;
		}

		/// <summary>
		/// Side 2 reads spec.gate.pos, so it needs a gate in the spec.
		/// </summary>
		public dmChipPos CommonTargetBySide(int side) {
			if (side == 2) {
				return spec.gate.pos;
			}
			return CommonTargetByFriend;
		}

		public void ClearObject() {
			foreach (dmFloor floor in floors) {
				floor.ClearObject();
			}
			foreach (var go in autoload) {
				UnityEngine.Object.Destroy(go);
			}
			autoload.Clear();
			loaded = false;
			spec = null;
			floors.Clear();
			charamapIndex = 0;
			charamapNext = 1;
			transporterMap_ = null;
		}
		//迷路になった移動先の情報更新
		private void SetupTransporterMap () {
			transporterMap_ = new int[spec.floors.Count, spec.floors.Count];
			int[] endpointValue = new int[spec.floors.Count];

			//初期化する
			for (int i = 0; i < spec.floors.Count; i++) {
				for (int j = 0; j < spec.floors.Count; j++){
					transporterMap_[i, j] = TRANSPORTER_ROUTE_NOINVASION_VALUE;
				}
				//Walk可能であることを示す
				transporterMap_[i, i] = TRANSPORTER_ROUTE_WALK_VALUE;
			}
			//幅優先で行き先を探索する
			Queue<TransporterWeightItem> transporterWeight = new Queue<TransporterWeightItem>();
			// A separate breadth-first search runs from each floor; endpointValue holds the best
			// chain length found so far to each floor and is reset for each source.
			for (int floorIndex = 0; floorIndex < spec.floors.Count; floorIndex++) {
				for (int search = 0; search < spec.floors.Count; search++) {
					endpointValue[search] = TRANSPORTER_ROUTE_ENDPOINT_VALUE;
				}
				//スタート地点をキューに追加
				for (int i = 0; i < spec.transporters.Count; i++){
					if (spec.transporters[i].from.y != floorIndex) {
						continue;
					}
					if (spec.transporters[i].from.y == spec.transporters[i].dest.y){
						continue;
					}
					transporterWeight.Enqueue(new TransporterWeightItem(i, i, 1));
				}
				while (transporterWeight.Count > 0){
					TransporterWeightItem item = transporterWeight.Dequeue();
					dmQuestData.dmTransporterData transporterData = spec.transporters[item.index];
					//既にもっと近い地点が見つかっていたらこの道は無視する
					if (endpointValue[transporterData.dest.y] <= item.weight){
						continue;
					}
					//今回の経路のほうが良好な経路は今回の経路に書き換える
					transporterMap_[floorIndex, transporterData.dest.y] = item.start;
					endpointValue[transporterData.dest.y] = item.weight;
					//不整合経路は除外する
					for (int i = 0; i < spec.transporters.Count; i++){
						dmQuestData.dmTransporterData nextTransporter = spec.transporters[i];
						//移動先に移動しても意味がないので除外
						if(nextTransporter.from.y == nextTransporter.dest.y){
							continue;
						}
						if (nextTransporter.from.y != transporterData.dest.y){
							continue;
						}
						transporterWeight.Enqueue(new TransporterWeightItem(item.start, i, item.weight + 1));
					}
				}
			}
		}

		/// <summary>
		/// Returns the first transporter to take from floor from toward dest. It returns null when
		/// the floors are the same, either is out of range, or no chain connects them.
		/// </summary>
		public dmQuestData.dmTransporterData CalcTransporter(int from, int dest){
			//同一地点に移動しても意味がないのでNo
			if (from == dest) {
				return null;
			}
			//どちらもマイナスの値はありえないので弾く
			if (from < 0 || from >= spec.floors.Count) {
				return null;
			}
			if (dest < 0 || dest >= spec.floors.Count) {
				return null;
			}
			//移動先が見つからない場合
			int restIndex = transporterMap_[from, dest];
			if (restIndex == TRANSPORTER_ROUTE_WALK_VALUE || restIndex == TRANSPORTER_ROUTE_NOINVASION_VALUE) {
				return null;
			}
			//転送先がしていされたフロアの
			return spec.transporters[restIndex];
		}
	}
}
