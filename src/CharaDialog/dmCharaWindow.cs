/*
 * Builds and runs a character detail dialog: a caller passes a character to Setup, and the next
 * Update starts the Initialize coroutine. Initialize fills the name plate and the skill panels,
 * sets up the lock, voice and model buttons, and creates one swipeable card image per distinct art
 * for each maten rank. It then adds text panels one at a time with short pauses. Button handlers
 * share the window's state: the current mode, the loaded model and its playback routine, and the
 * identity of the voice now playing. Closing clears the loaded voice and raises the done flag.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;
using TMPro;
using Api;
using Api.My;


namespace CharaDialog
{
	[RequireComponent(typeof(AudioSource))]
	public class dmCharaWindow : MonoBehaviour
	{
		/// <summary>
		/// Set by Setup and cleared when the component is disabled, so other code can tell whether
		/// a character window is showing.
		/// </summary>
		public static bool isEnableWindow { get; private set; }

		[SerializeField] public ScrollRect LeftWindowScrollView;
		[SerializeField] public RectTransform LeftWindowContents;
		[SerializeField] public dmNameWindow NameWindow;
		[SerializeField] public dmCharaGraphic CharaGraphic;
		[SerializeField] public dmCenterWindow CenterWindowPrefab;
		[SerializeField] public dmSkillWindow SkillWindowPrefab;
		[SerializeField] public dmFlavorText FlavorWindowPrefab;
		[SerializeField] public PageScrollRect CharaImageScrollView;
		[SerializeField] public RectTransform CharaImageContent;
		[SerializeField] public GameObject CharaImagePrefab;
		[SerializeField] public Transform CharaModel;
		[SerializeField] public Button LeftArrow;
		[SerializeField] public Button RightArrow;
		[SerializeField] public Button ChangeModelButton;
		[SerializeField] public Button VoiceButton;
		[SerializeField] public Button LockButton;
		[SerializeField] public Button CloseButton;
		[SerializeField] public Sprite LockOnSprite;
		[SerializeField] public Sprite LockOffSprite;
		[SerializeField] public Sprite LockNgSprite;
		[SerializeField] public Sprite VoiceOnSprite;
		[SerializeField] public Sprite VoiceOffSprite;
		[SerializeField] public Sprite VoiceNgSprite;
		[SerializeField] public Sprite ChangeModelOnSprite;
		[SerializeField] public Sprite ChangeModelOffSprite;
		[SerializeField] public Sprite ChangeModelNgSprite;

		[Serializable]
		public enum CharaType
		{
			Friend,
			Enemy,
			Other
		}

		/// <summary>
		/// Number of distinct card images made by Initialize; SetupArrow and the drag check use it
		/// as the page bound.
		/// </summary>
		private int pagesize = 0;
		private enum Mode
		{
			Image,
			Model
		}
		/// <summary>
		/// Image shows the swipeable 2D cards and Model shows the 3D model; OnClickChangeModel
		/// toggles between them.
		/// </summary>
		private Mode mode = Mode.Image;
		private GameObject charaModel = null;
		private Coroutine charaModelRoutine = null;
		private PlayableDirector charaModelPlayable = null;
		/// <summary>
		/// How long one model action plays before ModelAnimRoutine stops it; it is 0 when no model
		/// or timeline was found.
		/// </summary>
		private float charaModelActionDuration = 0f;
		private Image ChangeModelImage;
		private Image VoiceImage;
		private Image LockImage;

		private dmCharacter chara_;
		public dmCharacter chara { get { return chara_; } }
		private dmVoice voice_ = null;
		/// <summary>
		/// Type and index of the newest voice requested; PlayVoice compares its own values with
		/// these to see whether a later click has replaced it.
		/// </summary>
		private dmVoiceData.Type voicetype_ = dmVoiceData.Type.Nop;
		private int voiceindex_ = -1;
		private AudioSource audioSource_;

		private bool initialized_ = false;
		private bool done_ = false;
		private object userData_ = null;
		public object userData { get { return userData_; } }
		public bool done { get { return done_; } }

		/// <summary>
		/// Maps element types to the plate colour group: Daemon, Circle, Monster, Gimmick and Gate
		/// are Friend, Enemy is Enemy, and every other type falls to Other.
		/// </summary>
		public static CharaType GetCharaType(dmCharacter chara)
		{
			switch(chara.elemtype) {
			case dmElementData.ElementType.Daemon:
			case dmElementData.ElementType.Circle:
			case dmElementData.ElementType.Monster:
			case dmElementData.ElementType.Gimmick:
			case dmElementData.ElementType.Gate:
				return CharaType.Friend;
			case dmElementData.ElementType.Enemy:
				return CharaType.Enemy;
			default:
				return CharaType.Other;
			}
		}

		/// <summary>
		/// Unity runs Start before the first Update, so the image references cached here exist
		/// before Initialize uses them.
		/// </summary>
		void Start()
		{
			dmSe.Instance.PlayView();

			ChangeModelImage = ChangeModelButton.GetComponent<Image>();
			VoiceImage = VoiceButton.GetComponent<Image>();
			LockImage = LockButton.GetComponent<Image>();
			// The model button stays disabled until LoadCharaModel has instantiated a model.
			ChangeModelButton.interactable = false;
			ChangeModelImage.sprite = ChangeModelNgSprite;

			// Each swipe page is 555 units wide, which sets the step SetPage and the arrows move
			// by.
			CharaImageScrollView.pageWidth = 555f;
			audioSource_ = GetComponent<AudioSource>();

			LeftArrow.onClick.AddListener(OnClickLeftArrow);
			RightArrow.onClick.AddListener(OnClickRightArrow);
			ChangeModelButton.onClick.AddListener(OnClickChangeModel);
			VoiceButton.onClick.AddListener(OnClickVoice);
			LockButton.onClick.AddListener(OnClickLock);
			CloseButton.onClick.AddListener(OnClickClose);

			// 最初は非表示に
			CharaImagePrefab.SetActive(false);
			// With the card template deactivated here, every clone made in Initialize starts
			// hidden until LoadCharaImage gives it a texture; the graphic view stays hidden until
			// a card is tapped.
			CharaGraphic.gameObject.SetActive(false);
		}

		void Update()
		{
			// Polls each frame so a Setup call made at any time triggers a fresh build once a
			// character is set.
			if(!initialized_ && chara != null) {
				StartCoroutine(Initialize());
			}
		}

		void OnDisable()
		{
			isEnableWindow = false;
		}

		/// <summary>
		/// Resets initialized_ so the next Update rebuilds the window for the new character.
		/// </summary>
		public void Setup(dmCharacter chara, object userdata = null)
		{
			isEnableWindow = true;
			chara_ = chara;
			userData_ = userdata;
			initialized_ = false;
		}

		/// <summary>
		/// Builds all content for chara_; it must run only after Setup has supplied a character.
		/// </summary>
		private IEnumerator Initialize()
		{
			CharaType charatype = GetCharaType(chara);

			NameWindow.Setup(
				chara.name, 
				charatype, 
				chara.elemtype, 
				chara.division, 
				chara.level, 
				chara.maxLevel, 
				chara.maten
			);

			// 攻撃・アクティベートスキルがあるなら生成
			if (chara.attack != null || (chara.activeSkill != null)) {
				// Panels are parented under LeftWindowContents in creation order, so the order of
				// these blocks is the order of the left column.
				dmCenterWindow centerwindow = Instantiate<dmCenterWindow>(CenterWindowPrefab, LeftWindowContents);
				centerwindow.Setup(chara);
			}

			// アクティブスキル、性格、パッシブスキルがあるなら生成
			if((chara.activeSkill != null) || (chara.passiveSkillCount > 0) || dmPlayer.Instance.isSpecialBonusChara(chara.baseElementNo)) {
				dmSkillWindow skillwindow = Instantiate<dmSkillWindow>(SkillWindowPrefab, LeftWindowContents);
				skillwindow.Setup(chara);
			}

			// Characters that cannot be locked have the lock button hidden and disabled; otherwise
			// the sprite mirrors the current lock flag.
			if(chara.lockable) {
				LockButton.gameObject.SetActive(true);
				LockImage.sprite = chara.lockFlag ? LockOnSprite : LockOffSprite;
				LockButton.interactable = true;
			}
			else {
				LockButton.gameObject.SetActive(false);
				LockImage.sprite = LockNgSprite;
				LockButton.interactable = false;
			}
			ChangeModelImage.sprite = ChangeModelNgSprite;
			ChangeModelButton.interactable = false;
			if (chara.hasModel) {
				StartCoroutine(LoadCharaModel());
			}
			// Voice is offered only when a voice asset exists and the character is not a friend's.
			voice_ = dmBundleManager.Get().GetVoice(chara);
			if(voice_ != null && !chara.friendFlag) {
				VoiceImage.sprite = VoiceOffSprite;
				VoiceButton.interactable = true;
			}
			else {
				VoiceImage.sprite = VoiceNgSprite;
				VoiceButton.interactable = false;
			}
			HashSet<string> graphicset = new HashSet<string>();
			List<int> graphiclist = new List<int>();
			// Walks maten from the character's rank down to 0, or checks only rank 0 for a
			// friend's character, and keeps the first rank for each art path. For example, if rank
			// 2 and rank 1 share one path, maten 2 yields pages for ranks 2 and 0, so page 0 is
			// always the highest rank.
			for (int maten = chara.friendFlag ? 0 : chara.maten; maten >= 0; --maten) {
				string path = chara.card_bundle_path_with_maten(maten) + chara.card_asset_path_with_maten(maten);
				// ２重登録防止
				if(!graphicset.Contains(path)) {
					graphicset.Add(path);
					graphiclist.Add(maten);
				}
			}
			foreach (int maten in graphiclist) {
				GameObject go = Instantiate<GameObject>(CharaImagePrefab, CharaImageContent.GetComponent<RectTransform>());
				Button button = go.GetComponent<Button>();
				// Each lambda captures its own loop variable, so every card opens the graphic view
				// at its own rank.
				button.onClick.AddListener(() => OnClickChara(maten));
				StartCoroutine(LoadCharaImage(go, chara, maten));
			}
			pagesize = graphiclist.Count;
			CharaImageScrollView.OnSlideStart.AddListener(OnSlideStart);
			// A drag past the first or last card snaps back, as the arrows are hidden there.
			CharaImageScrollView.onDragPermit = (scroll, page, previous) => page >= 0 && page < pagesize;
			// Starts at page 0, so the left arrow begins hidden.
			SetupArrow(0);

			// Coroutines run synchronously up to their first yield, so setting the flag here keeps
			// Update from starting a second Initialize on the next frame.
			initialized_ = true;

			// Wait for NameWindow is opened.
			yield return new WaitForSeconds(0.3f);

			// エレメント設定説明があれば生成
			if (chara.elem != null && chara.elem.explain != null) {
				// Each text panel below is followed by a 0.3 second pause, so the panels appear
				// one after another.
				dmFlavorText flavor = Instantiate<dmFlavorText>(FlavorWindowPrefab, LeftWindowContents);
				string explain = chara.elem.explain;
				// Only Gimmick elements with an attack have their explanation filled in from
				// ability values.
				if(chara.elemtype == dmElementData.ElementType.Gimmick && chara.attack != null) {
					explain = dmAbilityData.FormatString(explain, chara.attack.abilities, chara.level, 100); // スキルLv100の値で置き換え
				}
				flavor.Setup(explain);
				yield return new WaitForSeconds(0.3f);
			}

			// フレーバーテキストがあれば生成
			if (chara.elem != null && chara.elem.flavorText != null) {
				// Adds one panel per flavor text entry, in list order.
				foreach(string text in chara.elem.flavorText) {
					dmFlavorText flavor = Instantiate<dmFlavorText>(FlavorWindowPrefab, LeftWindowContents);
					flavor.Setup(text);
					yield return new WaitForSeconds(0.3f);
				}
			}

			// 魔天フレーバーテキストがあれば生成
			if (chara.elem != null && chara.elem.daemon != null && chara.elem.daemon.maten != null) {
				// Shows the flavor of each maten rank reached, capped by the ranks defined; for
				// example, maten 3 with 5 rank entries shows the first three, and entries without
				// flavor are skipped.
				int num = Math.Min(chara.maten, chara.elem.daemon.maten.matens.Count);
				for (int i = 0; i < num; ++i) {
					dmMatenData.dmMatenRankData maten = chara.elem.daemon.maten.matens[i];
					if (maten.flavor != null) {
						dmFlavorText flavor = Instantiate<dmFlavorText>(FlavorWindowPrefab, LeftWindowContents);
						flavor.Setup(maten.flavor);
						yield return new WaitForSeconds(0.3f);
					}
				}
			}

			// パワーアップボーナスフレーバーテキストがあれば生成
			int baseelem = chara.baseElementNo;
			// Adds every flavor-text bonus the player holds for this character's base element.
			foreach (dmPowerupBonusData bonus in dmPlayer.Instance.powerupbonus) {
				if (bonus.elementNo == baseelem && bonus.genre == dmPowerupBonusData.Genre.AddFlavorText) {
					dmFlavorText flavor = Instantiate<dmFlavorText>(FlavorWindowPrefab, LeftWindowContents);
					flavor.Setup(bonus.flavorText);
					yield return new WaitForSeconds(0.3f);
				}
			}

			// CV生成
			if (chara.elem != null && chara.elem.cv != null) {
				// The voice credit is its own panel, after all the flavor panels.
				dmFlavorText flavor = Instantiate<dmFlavorText>(FlavorWindowPrefab, LeftWindowContents);
				flavor.Setup("CV:" + chara.elem.cv + " ");
				yield return new WaitForSeconds(0.3f);
			}

			initialized_ = true;
		}

		/// <summary>
		/// For example, with pagesize 3, page 0 shows only the right arrow, page 1 shows both and
		/// page 2 shows only the left.
		/// </summary>
		private void SetupArrow(int page)
		{
			LeftArrow.gameObject.SetActive(page > 0);
			RightArrow.gameObject.SetActive(page + 1 < pagesize);
		}

		private void OnSlideStart(int page)
		{
			SetupArrow(page);
		}

		/// <summary>
		/// Loads the card texture for one rank and turns it into a sprite with a bottom-left pivot.
		/// The card is shown only when a texture arrives, so a failed load leaves that page hidden.
		/// </summary>
		private IEnumerator LoadCharaImage(GameObject gameobject, dmCharacter chara, int maten)
		{
			yield return dmBundleManager.Get().LoadAsset<Texture2D> (
				"chara/",
				chara.card_bundle_path_with_maten(maten),
				chara.card_asset_path_with_maten(maten),
				(texture, result, message) => {
					if (texture != null) {
						Sprite sprite = Sprite.Create(
							texture, 
							new Rect(0.0f, 0.0f, texture.width, texture.height),
							Vector2.zero
						);
						gameobject.GetComponent<Image>().sprite = sprite;
						gameobject.SetActive(true);
					}
				}
			);
		}

		/// <summary>
		/// Loads the common bundle before the character's model bundle, then instantiates the
		/// prefab under CharaModel.
		/// </summary>
		private IEnumerator LoadCharaModel()
		{
			// common必要
			yield return dmBundleManager.Get().LoadCommon();
			yield return dmBundleManager.Get().LoadCharaModel(chara);

			GameObject prefab = dmBundleManager.Get().GetPrefab("model/", chara.elem.bundle, chara.elem.prefab);
			if (prefab != null) {
				// Any exception while setting up the model is logged and stops the setup, so later
				// steps such as enabling the model button are skipped.
				try {
					charaModel = Instantiate<GameObject>(prefab, CharaModel);
					charaModelPlayable = charaModel.GetComponent<PlayableDirector>();
					charaModelActionDuration = GetCharaModelActionDuration();
					// Changeボタン
					ChangeModelImage.sprite = ChangeModelOffSprite;
					ChangeModelButton.interactable = true;
					// 複数チップサイズがあるなら縮小表示
					if (chara.elem.chipMax > 1) {
						// Models covering more than one chip shrink by 0.85 per unit of their
						// smaller chip side; for example, a side of 2 gives 0.85 × 0.85 = 0.7225.
						int factor = (chara.elem.chipSize.x < chara.elem.chipSize.z) ? chara.elem.chipSize.x : chara.elem.chipSize.z;
						float scale = 1f;
						for (int i = 0; i < factor; ++i) {
							scale *= 0.85f;
						}
						charaModel.transform.localScale = new Vector3(scale, scale, scale);
					}
				}
				catch (System.Exception e) {
					Debug.LogError(e.Message);
				}
			}
		}

		/// <summary>
		/// When enabled, the sprite shows On while audio plays and Off otherwise; when disabled, it
		/// shows the NG sprite.
		/// </summary>
		private void SetVoiceButton(bool interactive)
		{
			Sprite sprite = VoiceNgSprite;
			if (interactive) {
				sprite = audioSource_.isPlaying ? VoiceOnSprite : VoiceOffSprite;
			}
			VoiceImage.sprite = sprite;
			VoiceButton.interactable = interactive;
		}

		/// <summary>
		/// When enabled, the sprite follows chara.lockFlag as it reads at that moment.
		/// </summary>
		private void SetLockButton(bool interactive)
		{
			Sprite sprite = LockNgSprite;
			if (interactive) {
				sprite = chara.lockFlag ? LockOnSprite : LockOffSprite;
			}
			LockImage.sprite = sprite;
			LockButton.interactable = interactive;
		}

		/// <summary>
		/// Picks a random voice type and index, loads that clip and plays it. It then waits until
		/// playback ends or a newer click changes voicetype_ or voiceindex_. Only the newest
		/// request resets the button, so an older routine that was replaced leaves the button
		/// alone.
		/// </summary>
		private IEnumerator PlayVoice()
		{
			dmVoiceData.Type voicetype = GetPlayVoiceType();
			// Random.Range with int bounds excludes the upper bound, so the index runs from 0 to
			// one less than the maximum count.
			int voiceindex = UnityEngine.Random.Range(0, dmVoiceData.GetMaxVoiceCount(voicetype, chara.elemtype, chara.maten));
			yield return voice_.Load(chara.elemtype, voicetype, chara.voicedata, chara.maten, voiceindex);
			AudioClip audio = voice_.GetAudioClip(voicetype, chara.elemtype, chara.maten, voiceindex);
			voicetype_ = voicetype;
			voiceindex_ = voiceindex;
			if(audio != null) {
				if (audioSource_.isPlaying) {
					audioSource_.Stop();
				}
				audioSource_.clip = audio;
				audioSource_.volume = dmVoice.volume;
				audioSource_.loop = false;
				audioSource_.Play();
				voicetype_ = voicetype;
				voiceindex_ = voiceindex;
				SetVoiceButton(true);
				// Yields one frame at a time until the clip ends or a newer request replaces this
				// one.
				while(audioSource_.isPlaying && voicetype == voicetype_ && voiceindex == voiceindex_) {
					yield return null;
				}
			}
			if (voicetype == voicetype_ && voiceindex == voiceindex_) {
				SetVoiceButton(true);
			}
		}

		private dmVoiceData.Type GetPlayVoiceType()
		{
			// The integer overload gives 0 to 11 inclusive, which is cast directly to the voice
			// type enum.
			int rand = UnityEngine.Random.Range(0, 12);
			return (dmVoiceData.Type)rand;
		}

		private void OnClickLeftArrow()
		{
			CharaImageScrollView.OnClickArrowLeft();
		}

		private void OnClickRightArrow()
		{
			CharaImageScrollView.OnClickArrowRight();
		}

		/// <summary>
		/// Switching to the model resets the cards to page 0 and starts the animation loop;
		/// switching back stops that loop so it no longer drives the hidden model.
		/// </summary>
		private void OnClickChangeModel()
		{
			switch(mode) {
			case Mode.Image:
				// ３Ｄモデルへ切り替え
				mode = Mode.Model;
				CharaImageScrollView.SetPage(0);
				CharaImageScrollView.gameObject.SetActive(false);
				CharaModel.gameObject.SetActive(true);
				charaModelRoutine = StartCoroutine(ModelAnimRoutine());
				break;
			case Mode.Model:
				// ２Ｄ画像へ切り替え
				mode = Mode.Image;
				if (charaModelRoutine != null) {
					StopCoroutine(charaModelRoutine);
					charaModelRoutine = null;
				}
				CharaImageScrollView.gameObject.SetActive(true);
				CharaModel.gameObject.SetActive(false);
				break;
			}

		}

		/// <summary>
		/// The button is disabled while the clip loads; PlayVoice enables it again once playback
		/// starts or the load ends.
		/// </summary>
		private void OnClickVoice()
		{
			SetVoiceButton(false);
			StartCoroutine(PlayVoice());
		}

		private void OnClickLock()
		{
			SetLockButton(false);
			// Asks the server to flip the lock flag and sends the current new flag with it; the
			// button stays disabled until the call returns, whatever its status.
			CharactersUpdate api = new CharactersUpdate(chara, !chara.lockFlag, chara.newFlag);
			StartCoroutine(CallApi.Call(api, (req, status) => {
				SetLockButton(true);
				return;
			}));
		}

		/// <summary>
		/// Taps are ignored while the graphic view is still busy with an earlier request.
		/// </summary>
		public void OnClickChara(int maten)
		{
			if (CharaGraphic.state != dmCharaGraphic.State.Done) {
				return;
			}
			CharaGraphic.Setup(this, chara, maten);
		}

		/// <summary>
		/// Unloads this character's voice data and raises done for whoever owns the window.
		/// </summary>
		private void OnClickClose()
		{
			dmBundleManager.Get().ClearVoice(chara.voicedata);
			done_ = true;
		}

		/// <summary>
		/// Every 3 seconds it plays the model's timeline held on its last frame, waits for the
		/// action duration, then stops it. Without a timeline the loop only waits, and it runs
		/// until OnClickChangeModel stops it.
		/// </summary>
		private IEnumerator ModelAnimRoutine()
		{
			Transform model = charaModel.transform.Find("model");
			Animator animator = (model == null) ? null : model.GetComponent<Animator>();
			while (true) {
				// 3秒毎にモーション速度に合わせたアニメーション
				yield return new WaitForSeconds(3f);
				if(charaModelPlayable == null) {
					continue;
				}
				charaModelPlayable.Play(charaModelPlayable.playableAsset, DirectorWrapMode.Hold);
				yield return new WaitForSeconds(charaModelActionDuration);
				charaModelPlayable.Stop();
			}
		}

		/// <summary>
		/// Uses the timeline length when the model has a PlayableDirector; otherwise it falls back
		/// to the particle systems in the model.
		/// </summary>
		private float GetCharaModelActionDuration()
		{
			if (charaModel == null) {
				return 0f;
			}

			if (charaModelPlayable != null) {
				return (float) charaModelPlayable.duration;
			}

			float duration = 0f;
			ParticleSystem[] ps = charaModel.GetComponentsInChildren<ParticleSystem>(true);
			foreach (ParticleSystem p in ps) {
				if (duration > p.main.duration) {
					duration = p.main.duration;
				}
			}
			return duration;
		}
	}
}
