/*
 * Edits one quest character at a time through a Unity UI panel. Once the chara field is set from
 * outside, the next Update calls Initialize, which fills the read-only texts and copies level, max
 * HP, HP, attack, skill gauge and the fixed flag into private working fields. Input handlers parse
 * text into those fields and call Recalc, which rewrites the inputs and the DPS text from the
 * working values. Nothing reaches the character until OnClickCommit writes it back, together with
 * enemy group, gate or obstacle data in the quest degree. Commit and cancel both notify editTool
 * and clear chara, so the panel waits for the next assignment.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quest {

	public class dmCharaPanel
		: MonoBehaviour
	{
		// Public Members

		public dmEditTool	editTool;

		/// <summary>
		/// Set by the caller to open the panel and kept out of Unity serialization. Update treats a
		/// non-null value while initialied is false as the signal to initialize.
		/// </summary>
		[System.NonSerialized]
		public dmQuestChara	chara;

		public Text	ObjectNo;
		public Text	Name;
		public Text	ElemID;
		public Text	ElemName;
		public InputField	Level;
		public InputField	MaxHp;
		public InputField	Hp;
		public InputField	Atk;
		public InputField	ActiveSkillLv;
		public InputField	PassiveSkillLv;
		public Text	AtkPeriod;
		public Text	AtkSpeed;
		public Text	MoveSpeed;
		public Text	MoveAttr;
		public GameObject	EnemyInfo;
		public Text	EnemyAppearNo;
		public Text	EnemyNo;
		public RectTransform	EnemyRewards;

		public Toggle	FixedParam;
		public Toggle	DebugParam;
		public Toggle	ImmortalParam;

		public InputField	SkillGauge;
		public Text			MaxSkillGauge;

		public Text	Dps;
		public Text	Pos;
		public Text FirstPriority;
		public Text	InnerStatus;
		public Text BuffList;
		public Button RealtimeEvolveButton;

		// Private Members
		private bool	initialied;
		/// <summary>
		/// Working copies edited by the inputs. They are pushed to chara only in OnClickCommit, so
		/// cancel discards them.
		/// </summary>
		private int		level;
		private int		maxhp;
		private int		hp;
		private int		atk;
		private int		skillgauge;
		private bool	fixedParam;
		private bool	immortalParam;

		/// <summary>
		/// Set by the evolve button and cleared in Initialize. Commit applies realtime evolution
		/// only when this flag and both canRealtimeEvolve flags are true.
		/// </summary>
		private bool changeRealtimeEvolve;

		// Overrides


		void Update()
		{
			// Runs Initialize once per assigned chara. Commit and cancel reset the flag, so a
			// later chara gets a fresh fill.
			if( initialied == false )
			{
				if( chara != null )
				{
					Initialize();
				}
			}
		}

		// Public Methods

		public void OnChangeLevel()
		{
			int lv;
			if( int.TryParse( Level.text, out lv ) )
			{
				level = lv;

				// When parameters are not fixed, changing level recomputes attack and max HP from
				// the spec plus the character's coefficients. For example, CalcAtk returning 50
				// with atkCoef 5 gives 55. In fixed mode the hand-entered values are kept.
				if( fixedParam == false )
				{
					atk   = chara.spec.CalcAtk( level )   + chara.chara.atkCoef;
					maxhp = chara.spec.CalcMaxHp( level ) + chara.chara.hpCoef;
				}

				Recalc();
			}
		}

		public void OnChangeHp()
		{
			int _hp;
			// On unparsable text hp keeps its previous value and Recalc is skipped, so the field
			// shows the bad text until the next Recalc.
			if( int.TryParse( Hp.text, out _hp ) )
			{
				hp = _hp;
				Recalc();
			}
		}

		public void OnChangeMaxHp()
		{
			int _maxhp;
			if( int.TryParse( MaxHp.text, out _maxhp ) )
			{
				maxhp = _maxhp;
				Recalc();
			}
		}

		public void OnChangeAtk()
		{
			int _atk;
			if( int.TryParse( Atk.text, out _atk ) )
			{
				atk = _atk;
				Recalc();
			}
		}

		public void OnClickHpMax()
		{
			// Only the working value changes; chara.SetHP is called on commit.
			this.hp = maxhp;
			Recalc();
		}

		public void OnChangeFixedParam()
		{
			fixedParam = FixedParam.isOn;
			Recalc();
		}

		public void OnChangeImmortalParam()
		{
			// Recalc is not called because the toggle already shows the new state. The value is
			// applied on commit through SetupImmortal or ResetImmortal.
			immortalParam = ImmortalParam.isOn;
		}

		public void OnChangeDebugParam()
		{
		}

		public void OnClickSkillGaugeMax()
		{
			// Without an active skill there is no maximum to copy, so the gauge is left as is.
			if( chara.activeSkill != null )
			{
				skillgauge = chara.activeSkill.maxSkillGauge;
				Recalc();
			}
		}

		// リアルタイム進化を有効にする
		public void OnClickRealtimeEvolve()
		{
			changeRealtimeEvolve = true;
		}

		public void OnClickScoutEnemyReset()
		{
			// Acts on the character immediately, outside the commit flow.
			chara.SetMoveMode( 0 );
		}

		public void OnClickCommit()
		{
			int lv_active  = 0;
			int lv_passive = 0;

			// Fixed-param and immortal state are switched only when they differ, so unchanged
			// toggles do not re-run their setup.
			if( chara.chara.fixedParam != fixedParam )
			{
				chara.chara.SetFixedParam( fixedParam );
			}
			if( chara.immortal != immortalParam )
			{
				if( immortalParam )
				{
					chara.SetupImmortal();
				}
				else
				{
					chara.ResetImmortal();
				}
			}

			chara.chara.SetLevel( level );
			chara.chara.SetPref( maxhp, atk );
			chara.SetHP( hp );
			chara.skillGauge = skillgauge;

			if( chara.activeSkill != null )
			{
				// The level is written to both the running skill and chara.chara's copy.
				// SetupSkillLevel then recomputes from the chara.chara skills, and the new max
				// gauge is copied back to the running skill. If parsing fails, lv_active stays 0,
				// and that 0 is what the enemy group setup below receives.
				if( int.TryParse( ActiveSkillLv.text, out lv_active ) )
				{
					chara.activeSkill.level = lv_active;
					chara.chara.activeSkill.level = lv_active;
					chara.chara.SetupSkillLevel( chara.chara.activeSkill, chara.chara.passiveSkills );
					chara.activeSkill.maxSkillGauge = chara.chara.activeSkill.maxSkillGauge;
				}
			}
			if( chara.passiveSkills != null && chara.passiveSkills.Count > 0 )
			{
				if( int.TryParse( PassiveSkillLv.text, out lv_passive ) )
				{
					// Only the first passive skill's level is edited.
					chara.passiveSkills[0].level = lv_passive;
					chara.chara.passiveSkills[0].level = lv_passive;
					chara.chara.SetupSkillLevel( chara.chara.activeSkill, chara.chara.passiveSkills );
				}
			}

			// For enemies, the edit is also stored in the enemy group found by enemyNo. Fixed mode
			// stores max HP and attack as well as the skill levels; otherwise only the levels are
			// stored.
			if( chara.enemyNo > 0 )
			{
				dmQuestData.dmWaveData wave;
				dmQuestData.dmEnemyGroupData group;
				if( chara.quest.degree.FindEnemy( chara.enemyNo, out wave, out group ) )
				{
					if( fixedParam )
					{
						group.SetupFixed( level, maxhp, atk, lv_active, lv_passive );
					}
					else
					{
						group.SetupLevel( level, lv_active, lv_passive );
					}
				}
			}

			// 以下2者の設定を拾ってあげる
			switch( chara.spec.type )
			{
				// A gate's max HP lives in the quest degree. The gate record is recreated with the
				// new max HP, keeping the existing element number and position, or taking them
				// from this character when no gate exists.
				case dmElementData.ElementType.Gate:
					if( chara.quest.degree.gate != null )
					{
						chara.quest.degree.gate = dmQuestData.dmGateData.Create( chara.quest.degree.gate.elementNo, chara.quest.degree.gate.pos, maxhp );
					}
					else
					{
						chara.quest.degree.gate = dmQuestData.dmGateData.Create( chara.spec.no, chara.chipPos, maxhp );
					}
					break;

				case dmElementData.ElementType.Obstacle:
				{
					// Obstacles are looked up by chip position. A missing one is added to the
					// floor list indexed by chipPos.y.
					var obstacle = chara.quest.degree.FindObstacle( chara.chipPos );
					if( obstacle != null )
					{
						obstacle.maxHp = maxhp;
					}
					else
					{
						chara.quest.degree.floors[chara.chipPos.y].obstacles.Add( new dmFloorData.dmObstacleData( chara.spec.no, chara.chipPos, maxhp ) );
					}
					break;
				}
			}

			// リアルタイム進化
			if( changeRealtimeEvolve &&
				chara.canRealtimeEvolve &&
				chara.quest.setting.canRealtimeEvolve )
			{
				// Uses the element found by baseElementNo when the data set has it, otherwise the
				// spec's realtimeEvolveBaseSpec.
				var effectiveBase = dmElementDataSet.Get().Find( chara.spec.baseElementNo );
				chara.quest.SetRealtimeEvolve( effectiveBase == null ? chara.spec.realtimeEvolveBaseSpec : effectiveBase );
			}

			editTool.OnCommitCharaPanel();

			// Clearing chara and initialied returns the panel to its waiting state for Update.
			chara = null;
			initialied = false;
		}

		public void OnClickCancel()
		{
			editTool.OnCommitCharaPanel();
			chara = null;
			initialied = false;
		}

		// Private Methods

		private void Initialize()
		{
			// Shows wait time and resume time to one decimal, with /X appended when
			// attackingWaitFlag is false, for example 1.5/0.3/X. Characters without attack data
			// show a dash.
			string strOverride = "-";
			if( chara.attackData != null )
			{
				strOverride = chara.attackingWaitTime.ToString("N1") + "/" + chara.attackingWaitResumeTime.ToString("N1");
				if( chara.attackingWaitFlag == false )
				{
					strOverride += "/X";
				}
			}
			
			ObjectNo.text = strOverride;
			Name.text = string.Format( "{0}({1})", chara.charaName, chara.objectNo );
			// Enemies show their enemy number after the spec id, so id 120 with enemy 3 gives
			// 120(3).
			if( chara.enemyNo == 0 )
			{
				ElemID.text = string.Format( "{0}", chara.spec.id );
			}
			else
			{
				ElemID.text = string.Format( "{0}({1})", chara.spec.id, chara.enemyNo );
			}
			ElemName.text = chara.spec.name;
			BuffList.text = this.BuffString();

			// When there is no skill, its inputs are disabled and show NONE.
			if( chara.activeSkill != null )
			{
				ActiveSkillLv.text = chara.activeSkill.level.ToString();
				ActiveSkillLv.interactable = true;
				MaxSkillGauge.text = "/ " + chara.activeSkill.maxSkillGauge;
				SkillGauge.text = chara.skillGauge.ToString();
				SkillGauge.interactable = true;
			}
			else
			{
				MaxSkillGauge.text = " --- ";
				SkillGauge.interactable = false;
				ActiveSkillLv.text = "NONE";
				ActiveSkillLv.interactable = false;
			}
			if( chara.passiveSkills != null && chara.passiveSkills.Count > 0 )
			{
				PassiveSkillLv.text = chara.passiveSkills[0].level.ToString();
				PassiveSkillLv.interactable = true;
			}
			else
			{
				PassiveSkillLv.text = "NONE";
				PassiveSkillLv.interactable = false;
			}
			DebugParam.isOn = false;
			DebugParam.interactable = false;
			Pos.text = chara.chipPos.ToString();
			if( chara.HasPrimaryTarget )
			{
				FirstPriority.text = chara.PrimaryTarget.ToString();
			}
			else
			{
				FirstPriority.text = "NONE";
			}
			this.immortalParam = chara.immortal;
			ImmortalParam.isOn = this.immortalParam;

			// In Run state the first matching condition wins, in this order: realtime evolve,
			// attacking, action, attack target, primary target, move target, then the animation
			// state.
			switch( chara.state )
			{
				case dmQuestChara.State.Init:
				case dmQuestChara.State.InitWait:
					InnerStatus.text = "Init";
					break;

				case dmQuestChara.State.Run:
				{
					if( chara.isRealtimeEvolve )
					{
						InnerStatus.text = "RT進化中";
					}
					else
					if( chara.isAttackPlaying )
					{
						InnerStatus.text = "攻撃中";
					}
					else
					if( chara.isActionPlaying )
					{
						InnerStatus.text = "アクション中";
					}
					else
					if( chara.attackTargetNo != 0 )
					{
						// The target is looked up by object number. A null result means it is no
						// longer found, and the lost-target text is shown.
						var obj = chara.quest.charaByObjNo( chara.attackTargetNo );
						if( obj != null )
						{
							InnerStatus.text = string.Format( "{0}({1})ターゲット", obj.charaName, obj.objectNo );
						}
						else
						{
							InnerStatus.text = "ターゲットロスト";
						}
					}
					else
					if( chara.HasPrimaryTarget )
					{
						InnerStatus.text = "MustTo " + chara.moveTarget.Value + "/" + chara.PrimaryTarget;
					}
					else
					if( chara.moveTarget != null )
					{
						InnerStatus.text = "MoveTo " + chara.moveTarget.Value;
					}
					else
					{
						InnerStatus.text = chara.animState.ToString();
					}
					break;
				}

				case dmQuestChara.State.Dead:
				case dmQuestChara.State.DeadWait:
					InnerStatus.text = "Dead";
					break;

				case dmQuestChara.State.Finish:
					InnerStatus.text = "Finish";
					break;
			}

			// 元スペックからの差分を出力
			var dSpeed  = ( chara.move.speed        / chara.spec.move.speed        - 1.0f );
			if( chara.attackData != null )
			{
				var dPeriod = ( chara.attackData.period / chara.spec.attackData.period - 1.0f );
				AtkPeriod.text = string.Format( "{0:N3}({1:N3})", chara.attackData.period, -dPeriod );
				AtkSpeed.text  = string.Format( "{0:N3}({1:N3})", chara.attackData.speed,  chara.attackData.speed - chara.spec.attackData.speed );
			}
			else
			{
				AtkPeriod.text = "-";
				AtkSpeed.text  = "-";
			}
			MoveSpeed.text = string.Format( "{0:N3}({1:N3})", chara.move.speed,        dSpeed );

			// Joins move tags with a slash. The NONE sentinel is replaced on the first tag so no
			// leading slash appears, and no tags leaves NONE.
			string str = "NONE";
			if( chara.move.tags != null )
			{
				foreach( var tag in chara.move.tags )
				{
					if( str == "NONE" )
					{
						str = string.Empty;
					}
					else
					{
						str += "/";
					}
					str += dmMoveAttr.AttrToString( tag );
				}
			}
			MoveAttr.text = str;

			// 敵情報
			if( chara.enemyNo > 0 )
			{
				EnemyInfo.SetActive( true );
				EnemyAppearNo.text = chara.nolimitEnemy ? "無限湧き" : "" + chara.enemyAppearNo;
				EnemyNo.text       = "" + chara.enemyNo;

				// Child 0 is the template. The loop runs down to index 1 to remove old reward rows
				// while keeping the template. One copy per reward is then made visible, with x and
				// the count appended when number is above 1.
				var template = EnemyRewards.GetChild( 0 ).GetComponent<Text>();
				for( int i = EnemyRewards.childCount - 1; i > 0; i-- )
				{
					Destroy( EnemyRewards.GetChild( i ).gameObject );
				}

				if( chara.rewards != null )
				{
					foreach( var rewardData in chara.rewards )
					{
						var text = Instantiate( template, EnemyRewards );
						text.text = rewardData.number > 1 ? rewardData.name + "x" + rewardData.number : rewardData.name;
						text.gameObject.SetActive( true );
					}
				}
			}
			else
			{
				EnemyInfo.SetActive( false );
			}

			// パネル初期化
			level      = this.chara.chara.level;
			maxhp      = this.chara.chara.maxHp;
			hp         = this.chara.hp;
			atk        = this.chara.chara.atk;
			skillgauge = this.chara.skillGauge;
			fixedParam = this.chara.chara.fixedParam;

			RealtimeEvolveButton.interactable = chara.canRealtimeEvolve;
			changeRealtimeEvolve = false;

			// For gate elements, max HP comes from the quest's gate record, which is what Commit
			// writes back there.
			if( this.chara.chara.elemtype == dmElementData.ElementType.Gate && chara.quest.degree.gate != null )
			{
				// ゲートエレメントの場合はクエストのゲートを元にする
				maxhp = chara.quest.degree.gate.maxHp;
			}

			// Recalc then writes all working values into the inputs and toggles.
			initialied = true;
			Recalc();
		}

		private void Recalc()
		{
			// DPS is attack divided by speed plus period. For example, atk 100 with speed 0.5 and
			// period 1.5 gives 50.000. Without attack data it is 0.
			var dps = chara.attackData != null ? this.atk / ( chara.attackData.speed + chara.attackData.period ) : 0.0f;
			Level.text = level.ToString();
			MaxHp.text = maxhp.ToString();
			Hp.text    = hp.ToString();
			Atk.text   = atk.ToString();
			Dps.text   = dps.ToString( "N3" );
			SkillGauge.text = skillgauge.ToString();

			FixedParam.isOn = fixedParam;
			ImmortalParam.isOn = this.immortalParam;
		}

		private string BuffString()
		{
			string str = string.Empty;
			foreach( var buff in chara.buffs )
			{
				// One line per buff in the form id(type/LvN), each line ending in a newline.
				str = str + buff.spec.id + "(" + buff.spec.type.ToString() + "/Lv" + buff.level.ToString() + ")" + "\n";
			}
			return str;
		}
	}
}
