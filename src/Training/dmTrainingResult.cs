/*
 * Runs the training result screen. Start reads a dmTrainingResultSetting from dmSceneController
 * and fills two CharaPanels: the before panel shows the old character as fixed values, and the
 * after panel starts from the old values and animates toward the new ones. LoadCharaImage then
 * loads the face sprite, the voice and the achievement sound effect while the canvas Animator is
 * off, and only afterwards reveals the window, plays the result animation and starts the after
 * panel's exp gauge. The gauge calls back into UpdateExp, UpdateStatus and FinishStatus to rewrite
 * the texts. A click, or a held mouse button, loads the next scene, which is chosen by the
 * character's element type.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

namespace Training
{
    /// <summary>
    /// とれーにゅん結果画面
    /// </summary>
    
	public class dmTrainingResult : MonoBehaviour
	{
		/// <summary>
		/// One side of the before/after comparison. A panel with a non-null baseChara is the
		/// "after" panel: its texts start at baseChara's values and are moved toward afterChara's
		/// by the gauge callbacks.
		/// </summary>
		[System.Serializable]
		public class CharaPanel
		{
			public TextMeshProUGUI LevelText;
			public TextMeshProUGUI MaxLevelText;
			public List<Image> MatenImage;
			public dmTrainingExpGauge ExpGauge;
			public TextMeshProUGUI GetExpText;
			public TextMeshProUGUI HpText;
			public TextMeshProUGUI HpCoefText;
			public TextMeshProUGUI AtkText;
			public TextMeshProUGUI AtkCoefText;

			/// <summary>
			/// afterChara is the character passed to SetChara. baseChara is null on the before
			/// panel, and the callbacks below dereference it, so only the after panel may run
			/// StartGaugeAnim.
			/// </summary>
			private dmCharacter afterChara;
			private dmCharacter baseChara;

			private dmLevelupExpDataSet<dmLevelupExpData> table;

			/// <summary>経験値バーの初期値</summary>
			private float beforeExpGaugeRatio;
			/// <summary>経験値バーの最終値</summary>
			private float afterExpGaugeRatio;

			/// <summary>
			/// Must run before StartGaugeAnim, because it fills table and both gauge ratios, which
			/// the callbacks read.
			/// </summary>
			public void SetChara(dmCharacter chara, Sprite MatenOnSprite, Sprite MatenOffSprite, int beforeLevel, int beforeExp,dmCharacter baseChara,
				bool isLevelup)
			{
				bool isAfter = baseChara != null;
				afterChara = chara;
				this.baseChara = baseChara;
				// マテン画像のセット
				if (chara.elem.type == dmElementData.ElementType.Daemon)
				{
					for(int i = 0; i < MatenImage.Count; i++)
					{
						MatenImage[i].gameObject.SetActive(true);
						// Slots with index below chara.maten get the On sprite. Example: maten 2
						// with 5 images gives slots 0 and 1 On and slots 2 to 4 Off.
						MatenImage[i].sprite = i >= chara.maten ? MatenOffSprite : MatenOnSprite;
					}
				}
				else
				{
					for (int i = 0; i < MatenImage.Count; i++)
					{
						MatenImage[i].gameObject.SetActive(false);
					}
				}

				table = dmParams.CharaExpTable(chara.elem.type);
				// The exp gained inside the current level is divided by the exp that level needs,
				// giving a fraction of the bar. Example: totalexp of level 3 is 100, level 4's exp
				// is 50 and beforeExp is 125, so the ratio is (125-100)/50 = 0.5.
				beforeExpGaugeRatio = (beforeExp - table.level(beforeLevel).totalexp) * 1f / table.level(beforeLevel+1).exp;
				if (isAfter)
				{
					// Below max level, each level gained adds 1 to the ratio, so the gauge value
					// passes a whole number once per level-up. Example: from level 3 at 0.5 to
					// level 5 at 0.25 the target is 2.25.
					if (chara.level < chara.maxLevel)
					{
						afterExpGaugeRatio = (chara.exp - table.level(chara.level).totalexp) * 1f / table.level(chara.level + 1).exp;
						if(chara.level> beforeLevel)
						{
							afterExpGaugeRatio += (chara.level - beforeLevel);
						}
					}
					else
					{
						// At max level the gauge ends on a whole number equal to the levels
						// gained. Example: from level 3 to max level 5 the target is 2.0.
						afterExpGaugeRatio = (chara.level - beforeLevel);
					}
				}
				ExpGauge.Set(beforeExpGaugeRatio, 0);

				// The after panel first shows the base (before) values so the callbacks can count
				// up from them; MaxLevelText always uses chara.
				dmCharacter c = baseChara == null ? chara : baseChara;
				LevelText.text = c.level.ToString();
				MaxLevelText.text = chara.maxLevel.ToString();
				GetExpText.text = c.exp.ToString();
				HpText.text = c.maxHp.ToString();
				// The coefficient texts show the stat difference against baseChara, so they start
				// at zero.
				HpCoefText.text = "0";
				AtkText.text = c.atk.ToString();
				AtkCoefText.text = "0";


				Color col = Color.white;
				// レベルアップしていたら緑色の文字に変える
				if (isAfter)
				{
					if (isLevelup)
					{
						// Green is used only on the after panel, and only when the level rose;
						// every other case stays white.
						col = new Color(85f / 255f, 255f / 255f, 0f / 255f);
					}
				}
				LevelText.color = col;
				GetExpText.color = col;
		        HpText.color = col;
		        HpCoefText.color = col;
		        AtkText.color = col;
		        AtkCoefText.color = col;
			}

			/// <summary>
			/// 経験値バーをアニメーションさせる
			/// </summary>
			/// <param name="time">アニメーション時間</param>
			public void StartGaugeAnim(float time = 1.0f)
			{
				// The before panel never assigns afterExpGaugeRatio, so it stays 0 and no
				// animation starts there.
				if (afterExpGaugeRatio > 0)
				{
					// The callbacks are handed to the gauge: UpdateExp takes a level offset and a
					// ratio, UpdateStatus takes a level offset, and FinishStatus takes nothing.
					ExpGauge.Set(beforeExpGaugeRatio, afterExpGaugeRatio, time, 
						UpdateExp, UpdateStatus,  FinishStatus);
				}
			}

			/// <summary>
			/// Turns a gauge position into a displayed total exp: the new level's totalexp plus the
			/// floored share of the next level's exp. Example: totalexp(4) is 150, level 5's exp is
			/// 80 and ratio is 0.5, giving 150 + 40 = 190.
			/// </summary>
			private void UpdateExp(int pluslevel, float ratio)
			{
				int newLevel = baseChara.level + pluslevel;
				// MAXレベルのときは最終状況を正確に表示する
				if (newLevel == baseChara.maxLevel)
				{
					GetExpText.text = afterChara.exp.ToString();
				}
				else
				{
					int ex = table.level(newLevel).totalexp;
					ex += Mathf.FloorToInt(table.level(newLevel+1).exp * ratio);
					GetExpText.text = ex.ToString();
				}
			}

			/// <summary>
			/// Recomputes attack and HP for the intermediate level from the element's formulas plus
			/// the base character's coefficients. The coefficient texts show the gain over the
			/// base, and the exp text snaps to that level's totalexp.
			/// </summary>
			private void UpdateStatus(int pluslevel)
			{
				int lv = baseChara.level + pluslevel;
				int atk = baseChara.elem.CalcAtk(lv) + baseChara.atkCoef;
				int hp = baseChara.elem.CalcMaxHp(lv) + baseChara.hpCoef;
				LevelText.text = lv.ToString();
				AtkText.text = atk.ToString();
				HpText.text = hp.ToString();
				AtkCoefText.text = (atk - baseChara.atk).ToString();
				HpCoefText.text = (hp - baseChara.maxHp).ToString();
				GetExpText.text = table.level(lv).totalexp.ToString();

			}

			/// <summary>
			/// Overwrites all interpolated values with afterChara's real final stats, so the screen
			/// ends on the server-side result rather than on recomputed numbers.
			/// </summary>
			private void FinishStatus()
			{
				LevelText.text = afterChara.level.ToString();
				AtkText.text = afterChara.atk.ToString();
				HpText.text = afterChara.maxHp.ToString();
				AtkCoefText.text = (afterChara.atk - baseChara.atk).ToString();
				HpCoefText.text = (afterChara.maxHp - baseChara.maxHp).ToString();
				GetExpText.text = afterChara.exp.ToString();
			}


		}


		public GameObject SuccessAnim;
		public GameObject GrateSuccessAnim;
		public GameObject Window;
		public Button ScreenPanel;
		public CharaPanel BeforeChara = new CharaPanel();
		public CharaPanel AfterChara = new CharaPanel();
		public Image CharaImage;
		public Image CharaHaertBeatImage;
		public Image ResultTextImage;
		public Sprite SuccessImage;
		public Sprite GrateSuccessImage;
		public Sprite MatenOnSprite;
		public Sprite MatenOffSprite;

		private AudioSource audioSource;

		/// <summary>
		/// Everything visible is hidden, and the canvas Animator disabled, until LoadCharaImage has
		/// loaded its assets and turns them back on. Otherwise animations would play without the
		/// sprite.
		/// </summary>
		private void Start()
		{
			dmSe.Get();
			CharaImage.gameObject.SetActive(false);
			CharaHaertBeatImage.gameObject.SetActive(false);
			SuccessAnim.SetActive(false);
			GrateSuccessAnim.SetActive(false);
			Window.SetActive(false);

			ScreenPanel.onClick.AddListener(OnClick);
			audioSource = GetComponent<AudioSource>();
			audioSource.volume = dmVoice.volume;

            // A GameObject named Canvas carrying an Animator must exist in the scene;
            // LoadCharaImage looks it up the same way to re-enable it.
            GameObject canvas = GameObject.Find("Canvas");
            Animator anim = canvas.GetComponent<Animator>();
			anim.enabled = false;

            // If the scene was loaded with a different setting type, the cast yields null and
            // Initialize leaves the panels unset.
            dmTrainingResultSetting setting = dmSceneController.Instance.sceneSettting as dmTrainingResultSetting;
			Initialize(setting);
		}

        private void Update()
        {
            // Calls OnClick on every frame the left button is held, independently of ScreenPanel's
            // click listener.
            if(Input.GetMouseButton(0)) { OnClick(); }
        }

        private void Initialize(dmTrainingResultSetting setting)
		{
			if (setting != null)
			{
				// Level-up is judged only by comparing the two levels, so exp gained within a
				// level leaves the text white.
				bool isLevelup = (setting.afterChara.level > setting.beforeChara.level);
				ResultTextImage.sprite = GetResultTextImage(setting);
				// A null base makes this panel show beforeChara's values statically.
				BeforeChara.SetChara(setting.beforeChara, MatenOnSprite, MatenOffSprite, 
					setting.beforeChara.level, setting.beforeChara.exp, null, isLevelup);
				// The before level and exp seed the after panel's gauge start, and beforeChara
				// becomes its base for the stat differences.
				AfterChara.SetChara(setting.afterChara, MatenOnSprite, MatenOffSprite, 
					setting.beforeChara.level, setting.beforeChara.exp, setting.beforeChara, isLevelup);
				// キャラ画像を読み込み、経験値バーのアニメーションを開始する
				StartCoroutine(LoadCharaImage(setting.afterChara, setting.result, setting.afterChara.level- setting.beforeChara.level));
				
			}
		}

		/// <summary>
		/// With no valid setting this falls back to a default training-chara scene. Gimmick
		/// characters go to the gimmick powerup scene and all other types return to training with
		/// the updated character.
		/// </summary>
		public void OnClick()
        {
			// ギミックかそれ以外かで戻り先が異なるので対応する
	
			dmSceneController.ISceneSetting nextSceneSetting = null;
		    dmTrainingResultSetting setting = dmSceneController.Instance.sceneSettting as dmTrainingResultSetting;
		    if (setting != null)
		    {
			    if (setting.afterChara.elem.type != dmElementData.ElementType.Gimmick)
			    {
				    nextSceneSetting = new dmTrainingCharaSetting(setting.afterChara);
			    }
			    else
			    {
				    nextSceneSetting = new dmGimmickPowerupSetting(setting.afterChara);
			    }
		    }
		    else
		    {
			    nextSceneSetting = new dmTrainingCharaSetting();
		    }

		    dmSceneController.Instance.LoadScene(nextSceneSetting.sceneName, nextSceneSetting );

        }

        /// <summary>
        /// Any result other than Success or GreatSuccess yields a null sprite.
        /// </summary>
        private Sprite GetResultTextImage(dmTrainingResultSetting setting)
		{
			switch (setting.result)
			{
				case Result.Success: return SuccessImage;
				case Result.GreatSuccess: return GrateSuccessImage;
				default: return null;
			}
		}

        /// <summary>
        /// Non-Daemon characters use card art, so both images are resized to the card size and
        /// shifted left to x = -614.
        /// </summary>
        private void SetupCardCharaImage(RectTransform transform)
        {
            transform.sizeDelta = dmParams.CardSpriteSize;
            transform.localPosition = new Vector3(-614f, 0f);
        }

        /// <summary>
        /// The order matters. Assets load first (sprite, voice, sound effect), then the Animator,
        /// result animation, window and gauge start together, and the voice plays last after a
        /// delay.
        /// </summary>
        private IEnumerator LoadCharaImage(dmCharacter chara, Result result, int levelup)
		{
			if (chara.elem.type != dmElementData.ElementType.Daemon)
            {
                SetupCardCharaImage(CharaImage.GetComponent<RectTransform>());
                SetupCardCharaImage(CharaHaertBeatImage.GetComponent<RectTransform>());
            }


			// 表示がおかしくならないように画像自体を非表示にしておく
			CharaImage.gameObject.SetActive(false);
			CharaHaertBeatImage.gameObject.SetActive(false);
			// The face key defaults to "Ang" for results other than Success and GreatSuccess, and
			// is passed to the bundle and asset path lookups.
			var face = "Ang";
			switch (result)
			{
				case Result.Success: face = "Nor" ; break;
				case Result.GreatSuccess: face = "Lau"; break; 
			}
			// The same sprite goes to both the main image and the heartbeat image.
			yield return dmBundleManager.Get().LoadSprite("chara/",chara.graphic_bundle_path(face), chara.graphic_asset_path(face),
				(sprite, r, m) =>
				{
					CharaImage.gameObject.SetActive(true);
					CharaImage.sprite = sprite;
					CharaHaertBeatImage.gameObject.SetActive(true);
					CharaHaertBeatImage.sprite = sprite;
				});
			// Success selects the PowerUp voice; every other result selects GreatPowerUp.
			dmVoiceScriptData data = chara.voicescript(
				result == Result.Success ? dmVoiceData.Type.PowerUp : dmVoiceData.Type.GreatPowerUp);
			if (data != null)
			{
				yield return data.Load();
			}

			yield return dmSe.Achievement.Load();

			GameObject canvas = GameObject.Find("Canvas");
			Animator anim = canvas.GetComponent<Animator>();
			anim.enabled = true;

			if (result == Result.Success)
			{
				SuccessAnim.SetActive(true);
			}

			if (result == Result.GreatSuccess) {
				GrateSuccessAnim.SetActive(true);
			}
			
			// Both images are activated here even if the sprite callback never ran.
			CharaImage.gameObject.SetActive(true);
			CharaHaertBeatImage.gameObject.SetActive(true);
			Window.SetActive(true);
			// 経験値バーのアニメーション時間は1レベルあたり0.7秒にしておく
			float levelup_gauge = levelup * 0.7f + 0.7f;
			AfterChara.StartGaugeAnim(levelup_gauge);

			dmSe.Instance.Play(dmSe.Achievement.clip);

			if(data != null)
            {
				// The voice starts 1.1 s after the sound effect and passes frames to DrowTexture
				// while it plays.
				yield return new WaitForSeconds(1.1f);
				yield return data.Play(DrowTexture, audioSource);
				
			}
		}

		void DrowTexture(Texture2D texture)
		{
			// Each texture becomes a full-size sprite with a bottom-left pivot and replaces the
			// sprite on both images.
			var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
			CharaImage.sprite = sprite;
			CharaHaertBeatImage.sprite = sprite;
		}


	}


	/// <summary>
	/// とれーにゅん結果画面へ渡す設定
	/// </summary>
	public class dmTrainingResultSetting : dmSceneController.ISceneSetting
	{
		/// <summary>
		/// The scene that dmSceneController.LoadScene opens for this setting.
		/// </summary>
		public string sceneName { get { return "04240_powerUp_result"; } }

		public dmCharacter beforeChara;
		public dmCharacter afterChara;
		public Result result;
		/// <summary>
		/// Both characters are used as given; the screen compares their level, exp and stats.
		/// </summary>
		public dmTrainingResultSetting(dmCharacter before, dmCharacter after, Result result)
		{
			beforeChara = before;
			afterChara = after;
			this.result = result;
		}
	}

}
