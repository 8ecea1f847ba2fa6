/*
 * Draws a screen-space gauge that follows one quest unit. Setup binds the unit, picks the hp
 * sprite by side, and chooses a secondary bar: skill charge for units with an active skill, or pop
 * timing for Circle units. Each frame, Update moves the gauge over the unit, refreshes the fills,
 * switches the images when visibility changes and drives two status icon slots. Obstacles show the
 * gauge for three seconds after being damaged, and other units whenever they are visible. The two
 * slots share the unit's HUD buffs by even and odd index, and each runs a fade-out, fade-in and
 * display cycle.
 */
namespace Quest 
{
    using UnityEngine;
    using UnityEngine.UI;

    public class dmHud : MonoBehaviour
    {
        enum Mode {
            Always = 0,
            Damaged = 1,
        }

		/// <summary>
		/// Whatever value is serialized here, Setup overwrites it based on the unit's type.
		/// </summary>
		[SerializeField]
		Mode mode;

		[SerializeField]
        public Image hp;

		[SerializeField]
		public Image hpbar;

		[SerializeField]
        public Image skill;

		[SerializeField]
		public Image skillbar;

		[SerializeField]
		public Image friendicon;

		[SerializeField]
		public Image[] statusicon;

        dmQuestChara chara;
        /// <summary>
        /// Setup replaces this default with the unit's damageEffectPos raised by 2.
        /// </summary>
        public Vector3 offsetPos = new Vector3(0.0f, 2.0f, 0.0f);
		SubGauge subgauge;
        const float StatusIconChangeTime = 5.0f;

		bool prevEnabled;
		bool inited;
		RectTransform rectTransform;
		/// <summary>
		/// Two slots: slot 0 starts at buff index 0 and slot 1 at index 1.
		/// </summary>
		StatusIconData[] status = new StatusIconData[2];


		public Sprite FriendHpSprite;
		public Sprite EnemyHpSprite;
		public Sprite SkillSprite;
		public Sprite PopSprite;

		enum SubGauge {
            None	= 0,
			Skill	= 1,
			Popup	= 2,
		}


		enum ChangeStatus {
			None,
			FadeIn,
			Display,
			FadeOut,
		}

		/// <summary>
		/// State for one icon slot: statusIndex is its place in the buff list, buffNo the buff
		/// shown, the change fields hold the pending icon, and statusChange is a timestamp, with
		/// zero meaning unset.
		/// </summary>
		class StatusIconData
		{
			public int statusIndex;
			public int buffNo;
			public int offset;
			public Image statusicon;
			public ChangeStatus changeStatus;
			public Sprite changeStatusIcon;
			public int changeBuffNo;
			public float statusChange;

			public StatusIconData(Image statusicon, int offset) {
				this.statusicon = statusicon;
				// Each slot gets its own copy of the material, so fading one icon's alpha leaves
				// other images untouched.
				this.statusicon.material	= new Material(statusicon.material);
				this.statusIndex			= offset;
				this.offset					= offset;
			}
		}

		public bool isDisplay {
			get { return GetIsDisplay(); }
		}

        public void Setup(dmQuestChara chara, Sprite friendImage)
        {
            this.chara = chara;
            LoadImage();
            mode = (chara.spec.type == dmElementData.ElementType.Obstacle) ? Mode.Damaged : Mode.Always;
            // Set to the opposite of the current display state, so the first UpdateVisibility sees
            // a change and switches every image.
            prevEnabled = !isDisplay;
            hpbar.enabled = isDisplay;

            offsetPos = chara.spec.damageEffectPos;
            offsetPos.y += 2;
			subgauge = SubGauge.None;

			if (friendImage != null) {
				friendicon.sprite = friendImage;

				friendicon.gameObject.SetActive(true);
			}

            // The skill bar takes priority over the pop bar; a unit with neither keeps
            // SubGauge.None and its secondary bar stays hidden.
            if (chara.activeSkill != null && chara.activeSkill.maxSkillGauge > 0) {
                LoadSkillBar();
                CalcSkillGauge();
                skillbar.enabled = isDisplay;
                subgauge = SubGauge.Skill;

            } else if (chara.spec.type == dmElementData.ElementType.Circle) {
                LoadPopBar();
                CalcPopupGauge();
                skillbar.enabled = isDisplay;
                subgauge = SubGauge.Popup;
            }

        }

		void LoadSkillBar()
		{
			skill.sprite		= SkillSprite;
			skill.type			= Image.Type.Filled;
			skill.fillMethod	= Image.FillMethod.Horizontal;
			skill.fillOrigin	= 0;

			skill.enabled = isDisplay;
		}

        void LoadPopBar()
        {
            skill.sprite      = PopSprite;
            skill.type        = Image.Type.Filled;
            skill.fillMethod  = Image.FillMethod.Horizontal;
            skill.fillOrigin  = 0;

            skill.enabled = isDisplay;
        }

        void LoadImage()
		{
            hp.sprite = (chara.side != (int)QuestCharaSide.Enemy) ? FriendHpSprite : EnemyHpSprite;
			hp.type				= Image.Type.Filled;
			hp.fillMethod		= Image.FillMethod.Horizontal;
			hp.fillOrigin		= 0;
			hp.enabled = isDisplay;

			CalcHpGauge();
        }

        /// <summary>
        /// Hides all gauges and builds the two slots from statusicon[0] and statusicon[1], so that
        /// array needs at least two entries.
        /// </summary>
        void Awake()
        {
            rectTransform		= GetComponent<RectTransform>();
            hp.enabled			= false;
            hpbar.enabled		= false;
            skill.enabled		= false;
            skillbar.enabled	= false;
            status[0]			= new StatusIconData(statusicon[0], 0);
            status[1]			= new StatusIconData(statusicon[1], 1);
        }

		void Start()
		{
			if (chara != null) {
				UpdatePos();
			} else {
	            hp.enabled			= false;
	            hpbar.enabled		= false;
	            skill.enabled		= false;
	            skillbar.enabled	= false;
			}
		}

        void Update()
        {
            if (chara == null) {
                hp.enabled			= false;
                hpbar.enabled		= false;
                skill.enabled		= false;
                skillbar.enabled	= false;
                return;
            }


            UpdateVisibility();

            UpdatePos();
            CalcHpGauge();
            UpdateStatusIcon(status[0]);
            UpdateStatusIcon(status[1]);

			switch (subgauge)
			{
				case SubGauge.Skill:	CalcSkillGauge();	break;
				case SubGauge.Popup:    CalcPopupGauge();   break;
			}
			
        }

        void UpdateVisibility()
        {
            if (prevEnabled != isDisplay || !inited) {
                prevEnabled				= isDisplay;
                hp.enabled				= isDisplay;
                hpbar.enabled			= isDisplay;
				inited					= true;

				if (subgauge != SubGauge.None)
				{
	                skill.enabled    = isDisplay;
                	skillbar.enabled = isDisplay;
				}
            }

        }

        void UpdatePos()
        {
            var q = chara.quest;
            // Projects the unit's position plus the offset through the quest's game camera into
            // screen space.
            Vector2 pos = RectTransformUtility.WorldToScreenPoint(q.gameCamera, chara.transform.position + offsetPos);
            rectTransform.position = pos;
        }

        void CalcHpGauge()
        {
            // For example, 30 of 120 hp gives a fill of 0.25.
            float	hpRatio		= chara.hp / (float)chara.maxHp;
            hp.fillAmount		= hpRatio;
        }

        void CalcSkillGauge()
		{
            float	skillRatio	= chara.skillGauge / (float)chara.activeSkill.maxSkillGauge;
            skill.fillAmount	= skillRatio;
        }

        void CalcPopupGauge()
        {
            // The fill rises as the next pop nears: with a period of 10 and 4 remaining, it is
            // 0.6, and it is capped at 1 once nextPopupTime goes below zero.
            float popupRatio = (chara.spec.circle.popPeriod - chara.nextPopupTime) / chara.spec.circle.popPeriod;
            if (popupRatio > 1.0f) popupRatio = 1.0f;
            skill.fillAmount = popupRatio;
        }

        void UpdateStatusIcon(StatusIconData status)
        {
			switch (status.changeStatus)
			{
				case ChangeStatus.None:		UpdateStatusIconNone(status);		break;
				case ChangeStatus.FadeOut:	UpdateStatusIconFadeOut(status);	break;
				case ChangeStatus.FadeIn:	UpdateStatusIconFadeIn(status);		break;
				case ChangeStatus.Display:	UpdateStatusIconDisplay(status);	break;
			}
        }

		void UpdateStatusIconDisplay(StatusIconData status)
		{
			// Zero means no deadline yet, so the current buff is kept for five seconds of
			// stateLap.
			if (status.statusChange == 0.0f) {
				status.statusChange		= chara.quest.stateLap + StatusIconChangeTime;
			}

			bool updateIcon		= false;
			bool force			= true;

			// There are three triggers. The index past the end of the list or a changed buff fades
			// the new icon straight in; a passed deadline fades the old icon out first.
			if (status.statusIndex >= chara.buffs.HudDisplayCount) {
				updateIcon		= true;
            } else if (chara.buffs.HudDisplayBuff(status.statusIndex).spec.no != status.buffNo) {
				updateIcon		= true;
            } else if (chara.quest.stateLap >= status.statusChange) {
				updateIcon		= true;
				force			= false;
            }

            if (updateIcon) {
				if (chara.buffs.HudDisplayCount > status.offset) {
					// Steps by two so each slot keeps its parity: with 5 buffs, slot 0 cycles 0,
					// 2, 4 and slot 1 cycles 1, 3, each wrapping to its own offset.
					status.statusIndex += 2;
					if (status.statusIndex >= chara.buffs.HudDisplayCount) {
						status.statusIndex = status.offset;
					}

					LoadStatusIcon(status, chara.buffs.HudDisplayBuff(status.statusIndex), force);
				} else {
					// There is no buff for this slot, so LoadStatusIcon puts it back to None.
					LoadStatusIcon(status, null, force);
				}
            }
        }

		void UpdateStatusIconFadeIn(StatusIconData status)
		{
			// On the first frame of the fade-in with nothing pending, the icon is hidden and the
			// slot returns to None.
			if (status.statusChange == 0.0f) {
				if (status.changeStatusIcon == null) {
                    if (status.statusicon.isActiveAndEnabled) {
						status.statusicon.gameObject.SetActive(false);
					}

					status.changeStatus = ChangeStatus.None;
					return;
				}

				//　１秒掛けてフェードイン
				status.statusChange			= chara.quest.stateLap;
				status.statusicon.sprite	= status.changeStatusIcon;
				status.buffNo				= status.changeBuffNo;

				status.changeStatusIcon		= null;

				if (!status.statusicon.isActiveAndEnabled) {
					status.statusicon.gameObject.SetActive(true);
				}
			}

			// The alpha is the seconds elapsed, so the fade-in takes one unit of stateLap.
			float	alpha	= chara.quest.stateLap - status.statusChange;
			if (alpha >= 1.0f) {
				alpha				= 1.0f;
				status.changeStatus	= ChangeStatus.Display;
				status.statusChange	= 0.0f;
			}

			status.statusicon.material.color	= new Color(1.0f, 1.0f, 1.0f, alpha);
		}

		void UpdateStatusIconFadeOut(StatusIconData status)
		{
			if (status.statusChange == 0.0f) {
				//　消えるアニメーションを初回だけに設定する
                if (!status.statusicon.isActiveAndEnabled) {
					// The icon is already hidden, so the fade is skipped and the slot goes
					// straight to the pending icon or to None.
					status.changeStatus = (status.changeStatusIcon != null) ? ChangeStatus.FadeIn : ChangeStatus.None;
					return;
				}

				status.statusChange			= chara.quest.stateLap;
			}

			// The alpha falls from 1 to 0 over one unit of stateLap.
			float	alpha	= 1.0f - (chara.quest.stateLap - status.statusChange);
			if (alpha <= 0.0f) {
				alpha				= 0.0f;
				status.changeStatus	= (status.changeStatusIcon != null) ? ChangeStatus.FadeIn : ChangeStatus.None;
				status.statusChange	= 0.0f;
			}

			status.statusicon.material.color	= new Color(1.0f, 1.0f, 1.0f, alpha);
		}

        void UpdateStatusIconNone(StatusIconData status)
        {
			if (status.statusChange == 0.0f) {
				// Setting 1.0 makes the hide step run only once per entry into None, and the slot
				// index returns to its own offset.
				status.statusChange = 1.0f;
				status.statusIndex	= status.offset;

				if (status.statusicon.isActiveAndEnabled) {
					status.statusicon.gameObject.SetActive(false);
				}
			}

			// Once a buff exists for this slot, a fade-out is requested; because the icon is
			// hidden, the fade-out passes straight on to the fade-in.
			if (chara.buffs.HudDisplayCount > status.offset) {
				LoadStatusIcon(status, chara.buffs.HudDisplayBuff(status.offset), false);
			}
        }

		void LoadStatusIcon(StatusIconData status, dmBuff buff, bool force)
		{
			status.changeBuffNo		= 0;
			status.changeStatusIcon	= null;
			// Clears the pending data; force chooses between fading in at once and fading out
			// first.
			status.changeStatus		= force ? ChangeStatus.FadeIn : ChangeStatus.FadeOut;
			status.statusChange		= 0;

			if (buff == null) {
				status.changeStatus = ChangeStatus.None;
				return;
			}


			var bundle = dmBundleManager.Get().GetBundle("effect/", "bufficon");
			if (bundle != null) {
				var texture = bundle.LoadAsset<Texture2D>(buff.spec.icon);
				if (texture != null) {
					// A new sprite is built from the texture on every call, pivoted at its corner.
					// If the texture fails to load, changeStatusIcon stays null and the fades end
					// in None.
					status.changeStatusIcon	= Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
					status.changeBuffNo		= buff.spec.no;
				} else {
					dmDebug.LogError("BUFF ICON LOAD FAILED => " + buff.spec.icon);
					// Logs every asset name in the bundle, to help find a misnamed icon.
					foreach (var name in bundle.GetAllAssetNames()) {
						dmDebug.Log(name);
					}
					dmDebug.Log("done");
				}
			}
		}

		bool GetIsDisplay()
		{
			switch (mode) {
			case Mode.Always:	return chara.visible;
			// A lastDamagedTime of 0 counts as never damaged; the three-second window is measured
			// on quest.lap.
			case Mode.Damaged:	return chara.visible && ((chara.lastDamagedTime == 0.0f) ? false : (chara.quest.lap < (chara.lastDamagedTime + 3.0f)));
			}

			return false;
		}
    }
}
