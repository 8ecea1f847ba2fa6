/*
 * Runs a scripted, step-by-step tutorial on top of a running dmQuest. Start waits for Setup to
 * supply the quest, then preloads each step's voice script and texture. Update does nothing until
 * OnQuestLoadEnded has been called and preloading has finished. It then enters steps one by one
 * through SetupCurrentStep, which first clears the previous step's overlays and input locks, then
 * applies the new step's permissions, exec commands, voice, message and image. A step ends when
 * CheckCurrentStepEnd sees the nextOk latch set, either by its own timer or kill-count checks or
 * by the public On* callbacks that the quest UI invokes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Tutorial;
using System.Collections;

namespace Quest {
	public class dmTutorialRunner : MonoBehaviour {
		public Image CharaImage;
		public Image WindowImage;
		public Image ExplainImage;
		public TextMeshProUGUI MessageText;
		public RectTransform FingerObject;
		public Image BalloonImage;
		public TextMeshProUGUI BalloonText;
		public Image MaskImage;
		public Button ClickTarget;

		/// <summary>
		/// Created on the first mask step and reused by later ones, so only one 1920x1080 texture
		/// is ever allocated.
		/// </summary>
		private Texture2D masktexture = null;
		/// <summary>
		/// Null until Setup runs; Start and Update both wait on it before doing anything.
		/// </summary>
		private dmQuest quest = null;
		[SerializeField] private dmQuestTutorialData tutorial = null;
		/// <summary>
		/// A value of -1 means no step has been entered yet, which makes Update call SetupFirst.
		/// </summary>
		[SerializeField] private int currentIndex = -1;
		[SerializeField] private dmQuestTutorialStepData current = null;
		//クリックを待つ系
		private float startTime = 0;
		/// <summary>
		/// Refreshed every frame from the quest's kill condition and compared against the EnemyKill
		/// thresholds.
		/// </summary>
		private int totalKilled = 0;
		/// <summary>
		/// While true, Update calls SetSuspended every frame. ClearObject calls SetResume exactly
		/// once and then drops the flag.
		/// </summary>
		private bool suspended = false;
		/// <summary>
		/// Copied every frame into quest.setting.canDisplayCharaDialog. It is false while a message
		/// step is shown and true again after ClearObject.
		/// </summary>
		private bool canCharaSelect = false;
		/// <summary>
		/// At most one plate exists at a time; it is destroyed when replaced or when the step is
		/// cleared.
		/// </summary>
		private dmCursor plate = null;
		private FlashEffect flashobject = null;
		private Coroutine voicescriptRoutine = null;
		private AudioSource audioSource;
		/// <summary>
		/// May hold null values when a lookup fails, so a failed script is not looked up again;
		/// playback checks for null before use.
		/// </summary>
		private Dictionary<string, dmVoiceScriptData> voicescripts = new Dictionary<string, dmVoiceScriptData>();
		/// <summary>
		/// Only textures that actually loaded are stored, so a failed load just shows no image for
		/// that step.
		/// </summary>
		private Dictionary<string, Texture2D> sprites = new Dictionary<string, Texture2D>();

		/// <summary>
		/// Set only by OnQuestLoadEnded. Together with loaded_, it gates all of Update.
		/// </summary>
		private bool started_ = false;
		private bool loaded_ = false;
		private bool ended_ = false;
		/// <summary>
		/// Step-completion latch. Callbacks or CheckCurrentStepEnd set it, and only ClearObject
		/// resets it.
		/// </summary>
		private bool nextOk = false;

		/// <summary>
		/// Exec commands already carried out in the current step. Because Update replays execList
		/// every frame, an exec missing from this set is retried each frame; the set is emptied in
		/// ClearObject.
		/// </summary>
		private HashSet<dmQuestTutorialStepData.Exec> executed_ = new HashSet<dmQuestTutorialStepData.Exec>();

		public dmQuestTutorialData data { get { return tutorial; } }

        public bool isTutorialEnded { get { return ended_; } }

        /// <summary>
        /// Also true before the quest has loaded or preloading has finished, as long as a tutorial
        /// is assigned and not ended.
        /// </summary>
        public bool isTutorialRunning { get { return tutorial != null && !ended_; } }

		/// <summary>
		/// Activating the object lets Start and Update run. Start then polls until this quest
		/// reference is set.
		/// </summary>
		public void Setup(dmQuest quest, dmQuestTutorialData tutorial) {
			this.quest = quest;
			this.tutorial = tutorial;
			this.current = null;

			this.gameObject.SetActive(true);
		}

		/// <summary>
		/// Registers the click handler and waits frame by frame for Setup. If no tutorial is
		/// assigned, loaded_ stays false and Update never proceeds. Assets are loaded one after
		/// another, in step order.
		/// </summary>
		private IEnumerator Start() {
			ClickTarget.onClick.AddListener(OnClickTarget);
			audioSource = GetComponent<AudioSource>();
			audioSource.volume = 1f;
			this.current = null;
			while (quest == null) { yield return null; }
			if (tutorial == null) { yield break; }
			foreach (var step in tutorial.steps) {
				if (!string.IsNullOrEmpty(step.voiceScript)) {
					yield return LoadVoiceScript(step.voiceScript);
				}
				if (!string.IsNullOrEmpty(step.sprite)) {
					yield return LoadSprite(step.sprite);
				}
			}
			this.loaded_ = true;
		}

		private IEnumerator LoadVoiceScript(string voicescript) {
			if (voicescripts.ContainsKey(voicescript)) { yield break; }
			// Lookup uses a fixed first key plus the step's script name.
			var data = dmVoiceScriptDataSet.Instance.Find("D0000_Anri_0", voicescript);
			if (data != null) {
				yield return data.Load(null);
			}
			// Added even when data is null, which marks the script as attempted so repeated steps
			// skip it.
			voicescripts.Add(voicescript, data);
		}

		private IEnumerator LoadSprite(string sprite) {
			if (sprites.ContainsKey(sprite)) { yield break; }
			// The bundle name is the lowercased asset name plus ".bundle", for example "Step01"
			// gives "step01.bundle" with asset "Step01"; the callback stores the texture only if
			// one came back.
			yield return dmBundleManager.Get().LoadAsset<Texture2D>("tutorial/", sprite.ToLower() + ".bundle", sprite, delegate (Texture2D t, bool r, string m) {
				if (t != null) {
					sprites.Add(sprite, t);
				}
			});
		}

		/// <summary>
		/// Per-frame driver. It stays idle until the quest is set, loading has finished and
		/// OnQuestLoadEnded has fired, and it stops for good once ended_ is set.
		/// </summary>
		private void Update() {
			if (quest == null || ended_) { return; }
			if (started_ == false || loaded_ == false) { return; }
			// SetupFirst reads steps[0], so the tutorial needs at least one step.
			if (currentIndex < 0) {
				SetupFirst();
			}
			else if (current.execList != null) {
				foreach(var setup in current.execList.GetTable()) {
					SetupCurrentStep(setup.Key, setup.Value);
				}
			}
			{
				// Queries the quest's kill condition for the side genre and converts it to an
				// integer count used by the EnemyKill checks.
				var vmask = dmTrigger.Killed;
				var tp = dmTriggerData.Genre.Side;
				dmQuest.CondValue vResult = quest.GetCondValue(vmask, tp, 2, 0, 0, null, 0, null);
				totalKilled = dmQuest.CondValue.GetIntValue(quest, vmask, vResult);
				// Re-asserts the suspension every frame while a message or Suspend step is active.
				if (suspended) {
					quest.SetSuspended();
				}
				//抑制
				quest.setting.canDisplayCharaDialog = canCharaSelect;

				// On completion the index advances. When it runs past the last step, ClearObject
				// runs and then all four input groups are reopened, since ClearObject itself locks
				// them; the dialog flag is written once more because ClearObject reset
				// canCharaSelect to true.
				if (CheckCurrentStepEnd()) {
					currentIndex += 1;
					if (currentIndex < tutorial.steps.Length) {
						current = tutorial.steps[currentIndex];
						SetupCurrentStep();
					} else {
						ended_ = true;
						ClearObject();
						SetupCurrentStep(dmQuestTutorialStepData.Action.PauseButton, dmQuestTutorialStepData.Flag.On);
						SetupCurrentStep(dmQuestTutorialStepData.Action.SlotButton, dmQuestTutorialStepData.Flag.On);
						SetupCurrentStep(dmQuestTutorialStepData.Action.PanelAll, dmQuestTutorialStepData.Flag.On);
						SetupCurrentStep(dmQuestTutorialStepData.Action.SummonAll, dmQuestTutorialStepData.Flag.On);
						quest.setting.canDisplayCharaDialog = canCharaSelect;
					}
				}
			}
		}

		/// <summary>
		/// Returns Euler angles for the finger cursor. RightUp and any unlisted direction give no
		/// rotation, LeftUp mirrors it around Y, and the Down variants add a -90 degree turn around
		/// Z. For example, LeftDown gives (0, 180, -90).
		/// </summary>
		private Vector3 CalcCursorRotate(dmQuestTutorialStepData.FingerDir rotate) {
			switch (rotate) {
				case dmQuestTutorialStepData.FingerDir.LeftUp:
					return new Vector3(0f, 180, 0f);
				case dmQuestTutorialStepData.FingerDir.LeftDown:
					return new Vector3(0f, 180, -90f);
				case dmQuestTutorialStepData.FingerDir.RightDown:
					return new Vector3(0f, 0f, -90f);
				case dmQuestTutorialStepData.FingerDir.RightUp:
					return Vector3.zero;
			}
			return Vector3.zero;
		}

		/// <summary>
		/// Only Elapsed and the EnemyKill cases compute nextOk here, every frame. All other kinds,
		/// including the chara-detail ones that are not listed, return whatever the On* callbacks
		/// latched. For example, with startTime 10.0 and elapsed 2.5, an Elapsed step ends on the
		/// first frame at or after 12.5; EnemyKill3 ends once totalKilled reaches 3.
		/// </summary>
		private bool CheckCurrentStepEnd() {
			switch (current.next) {
				case dmQuestTutorialStepData.Next.Click:
					break;
				case dmQuestTutorialStepData.Next.Elapsed:
					nextOk = (Time.time - startTime >= current.elapsed);
					break;
				case dmQuestTutorialStepData.Next.SlotButton:
					break;
				case dmQuestTutorialStepData.Next.PanelDecide:
					break;
				case dmQuestTutorialStepData.Next.SummonButton:
					break;
				case dmQuestTutorialStepData.Next.SummonDecide:
					break;
				case dmQuestTutorialStepData.Next.MasterSkillButton:
					break;
				case dmQuestTutorialStepData.Next.MasterSkillDecide:
					break;
				case dmQuestTutorialStepData.Next.EnemyKill1:
					nextOk = (totalKilled >= 1);
					break;
				case dmQuestTutorialStepData.Next.EnemyKill2:
					nextOk = (totalKilled >= 2);
					break;
				case dmQuestTutorialStepData.Next.EnemyKill3:
					nextOk = (totalKilled >= 3);
					break;
				case dmQuestTutorialStepData.Next.EnemyKill4:
					nextOk = (totalKilled >= 4);
					break;
				case dmQuestTutorialStepData.Next.EnemyKill5:
					nextOk = (totalKilled >= 5);
					break;
				case dmQuestTutorialStepData.Next.EnemyKill6:
					nextOk = (totalKilled >= 6);
					break;
				case dmQuestTutorialStepData.Next.EnemyKill7:
					nextOk = (totalKilled >= 7);
					break;
				case dmQuestTutorialStepData.Next.EnemyKill8:
					nextOk = (totalKilled >= 8);
					break;
				case dmQuestTutorialStepData.Next.EnemyKill9:
					nextOk = (totalKilled >= 9);
					break;
				case dmQuestTutorialStepData.Next.EnemyKill10:
					nextOk = (totalKilled >= 10);
					break;
			}
			return nextOk;
		}

		/// <summary>
		/// Enters step 0 directly; later steps are entered from Update.
		/// </summary>
		private void SetupFirst() {
			current = tutorial.steps[0];
			currentIndex = 0;
			SetupCurrentStep();
		}

		/// <summary>
		/// The order matters. ClearObject first locks every input and empties executed_, so the
		/// step's action flags can then re-open exactly what it allows, and its execs are free to
		/// run once each.
		/// </summary>
		private void SetupCurrentStep() {
			Debug.Log(current.Dump());
			ClearObject();
			// アクションの解放
			if (current.actionFlagList != null) {
				foreach (var action in current.actionFlagList) {
					SetupCurrentStep(action);
				}
			}
			if (current.execList != null) {
				foreach (var setup in current.execList.GetTable()) {
					SetupCurrentStep(setup.Key, setup.Value);
				}
			}
			// チュートリアルキャラ台詞
			if (!string.IsNullOrEmpty(current.voiceScript)) {
				dmVoiceScriptData data = null;
				if (voicescripts.TryGetValue(current.voiceScript, out data) && data != null) {
					CharaImage.gameObject.SetActive(true);
					voicescriptRoutine = StartCoroutine(data.Play(DrawTexture, audioSource, null, null,1f));
				}
			}
			// チュートリアルテキスト
			if (!string.IsNullOrEmpty(current.message)) {
				quest.SetSpriteStudioEffect(false);
				quest.SetSuspended();
				CharaImage.gameObject.SetActive(true);
				WindowImage.gameObject.SetActive(true);
				MessageText.gameObject.SetActive(true);
				MessageText.text = current.message;
				canCharaSelect = false;
				suspended = true;
			}
			// チュートリアル画像
			if (current.sprite != null) {
				Texture2D image = null;
				if (sprites.TryGetValue(current.sprite, out image)) {
					ExplainImage.gameObject.SetActive(true);
					// Pivot at the bottom-left corner; SetNativeSize sizes the image to the
					// texture's pixel size.
					ExplainImage.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), Vector2.zero);
					ExplainImage.SetNativeSize();
				}
			}
			// ネクストボタンで解除される奴
			switch (current.next) {
				case dmQuestTutorialStepData.Next.Click:
					ClickTarget.gameObject.SetActive(true);
					break;
				case dmQuestTutorialStepData.Next.Elapsed:
					startTime = Time.time;
					break;
			}
		}

		/// <summary>
		/// Dispatches one exec command unless it already ran in this step. Each Execute method
		/// records itself in executed_ only when it actually did its work.
		/// </summary>
		private void SetupCurrentStep(dmQuestTutorialStepData.Exec exec, dmQuestTutorialStepData.ExecData data) {
			if (executed_.Contains(exec)) { return; }
			switch (exec) {
				case dmQuestTutorialStepData.Exec.ReadyStart:
					ExecuteReadyStart(data);
					break;
				case dmQuestTutorialStepData.Exec.ReadyEnd:
					ExecuteReadyEnd(data);
					break;
				case dmQuestTutorialStepData.Exec.Clear:
					ExecuteClear(data);
					break;
				case dmQuestTutorialStepData.Exec.CameraMove:
					ExecuteCameraMove(data);
					break;
				case dmQuestTutorialStepData.Exec.Finger:
					ExecuteFinger(data);
					break;
				case dmQuestTutorialStepData.Exec.SkillGaugeMax:
					ExecuteSkillGaugeMax(data);
					break;
				case dmQuestTutorialStepData.Exec.PanelChange:
					ExecutePanelChange(data);
					break;
				case dmQuestTutorialStepData.Exec.FlashOut:
					ExecuteFlashOut(data);
					break;
				case dmQuestTutorialStepData.Exec.Plate:
					ExecutePlate(data);
					break;
				case dmQuestTutorialStepData.Exec.Mask:
					ExecuteMask(data);
					break;
				case dmQuestTutorialStepData.Exec.Hyperplasia:
					ExecuteHyperplasia(data);
					break;
				case dmQuestTutorialStepData.Exec.Suspend:
					ExecuteSuspend(data);
					break;
			}
		}
		private void ExecuteReadyStart(dmQuestTutorialStepData.ExecData data) {
			quest.SetReadyStartOk();
			executed_.Add(dmQuestTutorialStepData.Exec.ReadyStart);
		}
		private void ExecuteReadyEnd(dmQuestTutorialStepData.ExecData data) {
			quest.SetReadyEndOk();
			executed_.Add(dmQuestTutorialStepData.Exec.ReadyEnd);
		}
		private void ExecuteClear(dmQuestTutorialStepData.ExecData data) {
			quest.SetForceClear();
			executed_.Add(dmQuestTutorialStepData.Exec.Clear);
		}
		private void ExecuteCameraMove(dmQuestTutorialStepData.ExecData data) {
			// Converts the chip coordinate to world space, then moves by the chip's row and the
			// world x position.
			var pos = quest.map.ChipPos2World(data.chipPos);
			quest.FloorMove(data.chipPos.y, pos.x, true);
			executed_.Add(dmQuestTutorialStepData.Exec.CameraMove);
		}

		/// <summary>
		/// Places the finger at data.pos in anchored UI coordinates with the computed rotation. A
		/// fingerAnim of Flag.None leaves the animator's enabled state as it was.
		/// </summary>
		private void ExecuteFinger(dmQuestTutorialStepData.ExecData data) {
			var rotate = CalcCursorRotate(data.fingerDir);
			FingerObject.gameObject.SetActive(true);
			FingerObject.anchoredPosition = data.pos;
			FingerObject.rotation = Quaternion.Euler(rotate);
			var animator = FingerObject.GetComponentInChildren<Animator>();
			if (animator != null) {
				switch(data.fingerAnim) {
					case dmQuestTutorialStepData.Flag.On:
						animator.enabled = true;
						break;
					case dmQuestTutorialStepData.Flag.Off:
						animator.enabled = false;
						break;
				}
			}
			executed_.Add(dmQuestTutorialStepData.Exec.Finger);
		}

		/// <summary>
		/// Fills the gauge of only the first character on any floor whose base element matches and
		/// that has an active skill. canActiveSkill is forced on around the write and then
		/// restored. With no match, a null id or unknown element data, nothing is recorded, so
		/// Update retries every frame until a match appears.
		/// </summary>
		private void ExecuteSkillGaugeMax(dmQuestTutorialStepData.ExecData data) {
			if (data.targetElementId == null) { return; }
			var elementData = dmElementDataSet.Get().Find(data.targetElementId);
			if (elementData == null) { return; }
			foreach (var floor in quest.map.floors) {
				foreach(var chara in floor.charas) {
					if (chara.baseElementNo == elementData.baseElementNo && chara.activeSkill != null) {
						var canActiveSkill = quest.setting.canActiveSkill;
						quest.setting.canActiveSkill = true;
						chara.skillGauge = chara.activeSkill.maxSkillGauge;
						quest.setting.canActiveSkill = canActiveSkill;
						executed_.Add(dmQuestTutorialStepData.Exec.SkillGaugeMax);
						return;
					}

				}
			}
		}

		/// <summary>
		/// Any target outside the four listed values is not recorded and is retried on following
		/// frames.
		/// </summary>
		private void ExecutePanelChange(dmQuestTutorialStepData.ExecData data) {
			switch (data.targetPanel) {
				case dmQuestTutorialStepData.PanelTarget.Daemon:
					quest.SetSummonPanel(dmQuest.SummonType.Daemon);
					executed_.Add(dmQuestTutorialStepData.Exec.PanelChange);
					break;
				case dmQuestTutorialStepData.PanelTarget.Monster:
					quest.SetSummonPanel(dmQuest.SummonType.Monster);
					executed_.Add(dmQuestTutorialStepData.Exec.PanelChange);
					break;
				case dmQuestTutorialStepData.PanelTarget.Gimmick:
					quest.SetSummonPanel(dmQuest.SummonType.Gimmick);
					executed_.Add(dmQuestTutorialStepData.Exec.PanelChange);
					break;
				case dmQuestTutorialStepData.PanelTarget.Masterskill:
					quest.SetSummonPanel(dmQuest.SummonType.Master);
					executed_.Add(dmQuestTutorialStepData.Exec.PanelChange);
					break;
			}
		}

		/// <summary>
		/// The flash is loaded from Resources and parented under this object's RectTransform. The
		/// sibling index fixes its draw order among the children, since later siblings draw on top.
		/// With autoclose off it stays until ClearObject destroys it.
		/// </summary>
		private void ExecuteFlashOut(dmQuestTutorialStepData.ExecData data) {
			var prefab = UnityEngine.Resources.Load<FlashEffect>("whiteflush");
			flashobject = Object.Instantiate<FlashEffect>(prefab, GetComponent<RectTransform>());
			flashobject.transform.SetSiblingIndex(3);
			flashobject.autoclose = false;
			executed_.Add(dmQuestTutorialStepData.Exec.FlashOut);
		}

		/// <summary>
		/// Replaces any previous plate. It is placed on the chip's world position at a fixed height
		/// of 0.15 and tinted with a fixed color.
		/// </summary>
		private void ExecutePlate(dmQuestTutorialStepData.ExecData data) {
			if (plate != null) { Destroy(plate.gameObject); }
			var pos = quest.map.ChipPos2World(data.chipPos);
			pos.y = 0.15f;
			plate = UnityEngine.Object.Instantiate<dmCursor>(quest.cursorPrefab, pos, Quaternion.identity);
			plate.signaled = true;
			plate.color = new Color(1.0f, 0.4f, 1.0f);
			executed_.Add(dmQuestTutorialStepData.Exec.Plate);
		}

		/// <summary>
		/// Fills the whole texture with 40% black, then tints one rectangle 20% yellow. maskRect.y
		/// is treated as the top edge, so rows run from y - height up to y - 1. For example, (100,
		/// 500, 200, 150) covers x 100 to 299 and y 350 to 499, with the texture origin at the
		/// bottom-left. The rectangle must lie within 1920x1080.
		/// </summary>
		private void ExecuteMask(dmQuestTutorialStepData.ExecData data) {
			if (masktexture == null) {
				masktexture = new Texture2D(1920, 1080, TextureFormat.ARGB32, false);
			}
			MaskImage.gameObject.SetActive(true);
			var texture = masktexture;
			var pixels = texture.GetPixels();
			var maskcolor = Color.black;
			maskcolor.a = 0.4f;
			for (int i = 0; i < pixels.Length; ++i) {
				pixels[i] = maskcolor;
			}
			texture.SetPixels(pixels);
			pixels = texture.GetPixels((int)data.maskRect.x, (int)data.maskRect.y - (int)data.maskRect.height, (int)data.maskRect.width, (int)data.maskRect.height);
			maskcolor = Color.yellow;
			maskcolor.a = 0.2f;
			for (int i = 0; i < pixels.Length; ++i) {
				pixels[i] = maskcolor;
			}
			texture.SetPixels((int)data.maskRect.x, (int)data.maskRect.y - (int)data.maskRect.height, (int)data.maskRect.width, (int)data.maskRect.height, pixels);
			texture.Apply();
			// A new sprite is created on each call, from the same reused texture.
			MaskImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
			executed_.Add(dmQuestTutorialStepData.Exec.Mask);
		}

		private void ExecuteHyperplasia(dmQuestTutorialStepData.ExecData data) {
			// Uses the first monster in the quest deck.
			var daemon = quest.deck.monster(0);
			quest.TutorialSummonCircleHyperplasia(daemon, 10, 0.1f);
			executed_.Add(dmQuestTutorialStepData.Exec.Hyperplasia);
		}

		/// <summary>
		/// Same suspension as a message step but without any text; cleared by ClearObject.
		/// </summary>
		private void ExecuteSuspend(dmQuestTutorialStepData.ExecData data) {
			quest.SetSpriteStudioEffect(false);
			quest.SetSuspended();
			suspended = true;
			executed_.Add(dmQuestTutorialStepData.Exec.Suspend);
		}

		private void SetupCurrentStep(dmQuestTutorialStepData.ActionFlag actionFlag) {
			SetupCurrentStep(actionFlag.action, actionFlag.flag);
		}

		/// <summary>
		/// Flag.None changes nothing, On writes true and Off writes false. The "All" actions cover
		/// all four panels or all five slots, indices 0 to 4, of each summon array, while the
		/// numbered ones touch a single slot, with 1 mapping to index 0.
		/// </summary>
		private void SetupCurrentStep(dmQuestTutorialStepData.Action action, dmQuestTutorialStepData.Flag flagvalue) {
			if (flagvalue == dmQuestTutorialStepData.Flag.None) { return; }
			var flag = (flagvalue == dmQuestTutorialStepData.Flag.On);
			switch (action) {
				case dmQuestTutorialStepData.Action.PauseButton:
					quest.setting.canClickPause = flag;
					break;
				case dmQuestTutorialStepData.Action.SlotButton:
					quest.setting.canClickSlotChange = flag;
					break;
				case dmQuestTutorialStepData.Action.PanelAll:
					quest.setting.canClickChangeToDaemon = flag;
					quest.setting.canClickChangeToMonster = flag;
					quest.setting.canClickChangeToGimmick = flag;
					quest.setting.canClickChangeToMasterSkill = flag;
					break;
				case dmQuestTutorialStepData.Action.PanelDaemon:
					quest.setting.canClickChangeToDaemon = flag;
					break;
				case dmQuestTutorialStepData.Action.PanelMonster:
					quest.setting.canClickChangeToMonster = flag;
					break;
				case dmQuestTutorialStepData.Action.PanelGimmick:
					quest.setting.canClickChangeToGimmick = flag;
					break;
				case dmQuestTutorialStepData.Action.PanelMasterskill:
					quest.setting.canClickChangeToMasterSkill = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonAll:
					quest.setting.canClickSummonDaemon[0] = flag;
					quest.setting.canClickSummonDaemon[1] = flag;
					quest.setting.canClickSummonDaemon[2] = flag;
					quest.setting.canClickSummonDaemon[3] = flag;
					quest.setting.canClickSummonDaemon[4] = flag;
					quest.setting.canClickSummonMonster[0] = flag;
					quest.setting.canClickSummonMonster[1] = flag;
					quest.setting.canClickSummonMonster[2] = flag;
					quest.setting.canClickSummonMonster[3] = flag;
					quest.setting.canClickSummonMonster[4] = flag;
					quest.setting.canClickSummonGimmick[0] = flag;
					quest.setting.canClickSummonGimmick[1] = flag;
					quest.setting.canClickSummonGimmick[2] = flag;
					quest.setting.canClickSummonGimmick[3] = flag;
					quest.setting.canClickSummonGimmick[4] = flag;
					quest.setting.canClickSummonMasterSkill[0] = flag;
					quest.setting.canClickSummonMasterSkill[1] = flag;
					quest.setting.canClickSummonMasterSkill[2] = flag;
					quest.setting.canClickSummonMasterSkill[3] = flag;
					quest.setting.canClickSummonMasterSkill[4] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonDaemon:
					quest.setting.canClickSummonDaemon[0] = flag;
					quest.setting.canClickSummonDaemon[1] = flag;
					quest.setting.canClickSummonDaemon[2] = flag;
					quest.setting.canClickSummonDaemon[3] = flag;
					quest.setting.canClickSummonDaemon[4] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonMonster:
					quest.setting.canClickSummonMonster[0] = flag;
					quest.setting.canClickSummonMonster[1] = flag;
					quest.setting.canClickSummonMonster[2] = flag;
					quest.setting.canClickSummonMonster[3] = flag;
					quest.setting.canClickSummonMonster[4] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonGimmick:
					quest.setting.canClickSummonGimmick[0] = flag;
					quest.setting.canClickSummonGimmick[1] = flag;
					quest.setting.canClickSummonGimmick[2] = flag;
					quest.setting.canClickSummonGimmick[3] = flag;
					quest.setting.canClickSummonGimmick[4] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonMasterskill:
					quest.setting.canClickSummonMasterSkill[0] = flag;
					quest.setting.canClickSummonMasterSkill[1] = flag;
					quest.setting.canClickSummonMasterSkill[2] = flag;
					quest.setting.canClickSummonMasterSkill[3] = flag;
					quest.setting.canClickSummonMasterSkill[4] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonDaemon1:
					quest.setting.canClickSummonDaemon[0] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonDaemon2:
					quest.setting.canClickSummonDaemon[1] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonDaemon3:
					quest.setting.canClickSummonDaemon[2] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonDaemon4:
					quest.setting.canClickSummonDaemon[3] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonDaemon5:
					quest.setting.canClickSummonDaemon[4] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonMonster1:
					quest.setting.canClickSummonMonster[0] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonMonster2:
					quest.setting.canClickSummonMonster[1] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonMonster3:
					quest.setting.canClickSummonMonster[2] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonMonster4:
					quest.setting.canClickSummonMonster[3] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonMonster5:
					quest.setting.canClickSummonMonster[4] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonGimmick1:
					quest.setting.canClickSummonGimmick[0] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonGimmick2:
					quest.setting.canClickSummonGimmick[1] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonGimmick3:
					quest.setting.canClickSummonGimmick[2] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonGimmick4:
					quest.setting.canClickSummonGimmick[3] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonGimmick5:
					quest.setting.canClickSummonGimmick[4] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonMasterskill1:
					quest.setting.canClickSummonMasterSkill[0] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonMasterskill2:
					quest.setting.canClickSummonMasterSkill[1] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonMasterskill3:
					quest.setting.canClickSummonMasterSkill[2] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonMasterskill4:
					quest.setting.canClickSummonMasterSkill[3] = flag;
					break;
				case dmQuestTutorialStepData.Action.SummonMasterskill5:
					quest.setting.canClickSummonMasterSkill[4] = flag;
					break;
			}
		}

		/// <summary>
		/// Callback for voice playback. It builds a new sprite for every texture handed over.
		/// </summary>
		private void DrawTexture(Texture2D texture) {
			CharaImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
		}

		/// <summary>
		/// Tears down the previous step. It resumes the quest only if it was suspended, destroys
		/// the flash and plate, stops the voice coroutine and audio, locks all four input groups,
		/// hides every overlay and resets the timer, executed_ and nextOk. Also called once at the
		/// very end, just before the final unlock.
		/// </summary>
		private void ClearObject() {
			quest.SetSpriteStudioEffect(true);
			if (suspended) {
				quest.SetResume();
			}
			suspended = false;
			canCharaSelect = true;
			if (flashobject != null) {
				Destroy(flashobject.gameObject);
				flashobject = null;
			}
			if (plate != null) {
				Destroy(plate.gameObject);
				plate = null;
			}
			if (voicescriptRoutine != null) {
				StopCoroutine(voicescriptRoutine);
				voicescriptRoutine = null;
				if (audioSource.isPlaying) { audioSource.Stop(); }
			}
			MessageText.text = string.Empty;
			SetupCurrentStep(dmQuestTutorialStepData.Action.PauseButton, dmQuestTutorialStepData.Flag.Off);
			SetupCurrentStep(dmQuestTutorialStepData.Action.SlotButton, dmQuestTutorialStepData.Flag.Off);
			SetupCurrentStep(dmQuestTutorialStepData.Action.PanelAll, dmQuestTutorialStepData.Flag.Off);
			SetupCurrentStep(dmQuestTutorialStepData.Action.SummonAll, dmQuestTutorialStepData.Flag.Off);
			CharaImage.gameObject.SetActive(false);
			WindowImage.gameObject.SetActive(false);
			MaskImage.gameObject.SetActive(false);
			FingerObject.gameObject.SetActive(false);
			MessageText.gameObject.SetActive(false);
			ExplainImage.gameObject.SetActive(false);
			ClickTarget.gameObject.SetActive(false);
			startTime = Time.time;
			executed_.Clear();
			nextOk = false;
		}


		/// <summary>
		/// One of the two gates for Update; loading completion is the other.
		/// </summary>
		public void OnQuestLoadEnded() {
			started_ = true;
		}

		/// <summary>
		/// Wired to ClickTarget in Start. Clicks only count while the current step waits for Click.
		/// </summary>
		public void OnClickTarget() {
            if (current != null && current.next == dmQuestTutorialStepData.Next.Click) {
                nextOk = true;
            }
		}

        /// <summary>
        /// Like the other UI callbacks below, it only latches for a matching step kind, so events
        /// during other steps are ignored. The latch holds until the next ClearObject.
        /// </summary>
        public void OnSlotButton() {
            if (current != null && current.next == dmQuestTutorialStepData.Next.SlotButton) {
				nextOk = true;
            }
        }
        public void OnPanelDecide() {
            if (current != null && current.next == dmQuestTutorialStepData.Next.PanelDecide) {
                nextOk = true;
            }
        }
        public void OnSummonButton() {
            if (current != null && current.next == dmQuestTutorialStepData.Next.SummonButton) {
                nextOk = true;
            }
        }
        public void OnSummonDecide() {
            if (current != null && current.next == dmQuestTutorialStepData.Next.SummonDecide) {
                nextOk = true;
            }
        }
        public void OnMasterSkillButton() {
            if (current != null && current.next == dmQuestTutorialStepData.Next.MasterSkillButton) {
                nextOk = true;
            }
        }
        public void OnMasterSkillDecide() {
            if (current != null && current.next == dmQuestTutorialStepData.Next.MasterSkillDecide) {
                nextOk = true;
            }
        }
        /// <summary>
        /// Side 1 counts for CharaDetailFriend and side 2 for CharaDetailEnemy. CheckCurrentStepEnd
        /// does not recompute these kinds, so the latch set here decides.
        /// </summary>
        public void OnViewCharaDetail(dmQuestChara chara) {
            if (current == null) { return; }
            if (current.next == dmQuestTutorialStepData.Next.CharaDetailFriend) {
                if (chara.side == 1) {
                    nextOk = true;
                }
            } else if (current.next == dmQuestTutorialStepData.Next.CharaDetailEnemy) {
                if (chara.side == 2) {
                    nextOk = true;
                }
            }
        }
        /// <summary>
        /// Latches completion only when the current step waits for the detail view to close.
        /// </summary>
        public void OnCloseCharaDetail() {
            if (current != null && current.next == dmQuestTutorialStepData.Next.CloseCharadDetail) {
                nextOk = true;
            }
        }
    }
}
