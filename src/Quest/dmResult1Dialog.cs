/*
 * Drives the first quest result screen: Start fills the title, up to three challenge panels and up
 * to five master skill panels from the current quest's win result, then ActionTimeline plays the
 * reveal in a fixed order. That order is clear stamp, first-clear reward popup, challenge clear
 * marks and their reward popup, player exp gauge, master skill exp gauges, then a skill level-up
 * popup. One skip_ flag, set by any click on ClickTarget, fast-forwards every step still to come
 * and also ends the final tap wait. Other code polls done to know the screen has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Quest
{
    public class dmResult1Dialog : MonoBehaviour
	{
		/// <summary>
		/// Pairs a challenge's position in the degree's challenge list with its definition, for a
		/// challenge panel.
		/// </summary>
		public class ChallengeData
		{
			public int challengeIndex;
			public dmQuestData.dmChallengeData challenge;

			public ChallengeData(int idx, dmQuestData.dmChallengeData data)
			{
				challengeIndex = idx;
				challenge = data;
			}
		}
		/// <summary>
		/// Holds one master skill's exp before and after the quest, split into level and exp within
		/// that level, plus the flags that pass the gauge animation between the dialog and its
		/// dmResult1MasterSkill panel.
		/// </summary>
		public class MasterSkillData
		{
            private string name_;
            private string bundle_;
            private string icon_;
            private dmLevelupExpDataSet<dmLevelupExpData> levelupTable_;
			private int beforeExp_;
			private int beforeTotal_;
			private int beforeLevel_;
			private int afterExp_;
			private int afterTotal_;
			private int afterLevel_;
			private int beforeMaxExp_;
			private int afterMaxExp_;
			private int getExp_;
			private bool levelMax_;
			private bool anim_;
			private bool done_;

			public MasterSkillData(dmResult1MasterSkill master, dmMasterSkillData spec, dmLevelupExpDataSet<dmLevelupExpData> levelupData, int beforeExp, int afterExp, int getExp)
			{
                name_ = spec.name;
                bundle_ = spec.icon_bundle_name;
                icon_ = spec.icon_asset_name;
                levelupTable_ = levelupData;
				beforeTotal_ = beforeExp;
                // Exp inside a level is the total minus that level's starting total; e.g. if
                // FindLevel(150) gives level 3 whose totalexp is 120, beforeExp_ is 30.
                beforeLevel_ = levelupData.FindLevel(beforeTotal);
                beforeExp_ = beforeTotal_ - levelupData.level(beforeLevel_).totalexp;
				if (beforeLevel_ < dmParams.MaxMasterSkillLevel)
				{
					afterTotal_ = afterExp;
                    afterLevel_ = levelupData.FindLevel(afterTotal_);
                    afterExp_ = afterTotal_ - levelupData.level(afterLevel_).totalexp;
                    // level(n + 1).exp is the width of level n, the exp from n to n + 1, which the
                    // panel uses as the gauge's full span.
                    beforeMaxExp_ = levelupData.level(beforeLevel_ + 1).exp;
                    // At the level cap there is no next level, so the span is afterExp_ itself and
                    // the after ratio is a full gauge.
                    afterMaxExp_ = afterLevel_ >= dmParams.MaxMasterSkillLevel ? afterExp_ : levelupData.level(afterLevel_ + 1).exp;
                    getExp_ = getExp;
					levelMax_ = false;
				}
				else
				{
					// A skill already at the cap gains nothing: after equals before, getExp_ is 0
					// and both spans equal the current exp, so the gauge stays full.
					afterTotal_ = beforeTotal_;
					afterLevel_ = beforeLevel_;
					afterExp_ = beforeExp_;
					beforeMaxExp_ = beforeExp_;
					afterMaxExp_ = beforeExp_;
					getExp_ = 0;
					levelMax_ = true;
				}

				// Binds the panel to this data; the panel reads it in its next Update, so every
				// field must already be set here.
				master.Setup(this);
			}
			public string name  { get { return name_; } }
			public string bundle { get { return bundle_; } }
			public string icon { get { return icon_; } }
			public int beforeExp  { get { return beforeExp_; } }
			public int beforeTotal  { get { return beforeTotal_;  } }
			public int beforeLevel  { get { return beforeLevel_; } }
			public int afterExp  { get { return afterExp_; } }
			public int afterTotal  { get { return afterTotal_; } }
			public int afterLevel  { get { return afterLevel_; } }
			public int beforeMaxExp  { get { return beforeMaxExp_; } }
			public int afterMaxExp  { get { return afterMaxExp_; } }
			public int getExp  { get { return getExp_; } }
			public bool isLevelUp  { get { return afterLevel > beforeLevel; } }
			public bool isLevelMax  { get { return levelMax_; } }
			public bool isAnim  { get { return anim_; } }
			public bool isDone  { get { return done_; } }
            public dmLevelupExpDataSet<dmLevelupExpData>    levelupTable { get { return levelupTable_; } }

			/// <summary>
			/// anim_ is a one-shot request that the panel clears when it starts its gauge
			/// coroutine; done_ is set by the panel at the gauge's end and never cleared.
			/// </summary>
			public void SetAnimStart() { anim_ = true;  }
			public void ClearAnimStart() { anim_ = false; }
			public void SetAnimDone() { done_ = true;  }
		}

		public TextMeshProUGUI Title;
		public TextMeshProUGUI CaptionText;
		public GameObject ClearStumpEffect;
		public dmResult1Player Player;
		/// <summary>
		/// Slots are filled by challenge index; slots past the degree's challenge count are hidden
		/// in Start.
		/// </summary>
		public dmResult1Challenge[] Challenge = new dmResult1Challenge[3];
		/// <summary>
		/// Slot n shows the deck's nth master skill; empty deck slots hide their panel.
		/// </summary>
		public dmResult1MasterSkill[] MasterSkill = new dmResult1MasterSkill[5];
		public Button ClickTarget;
		public GameObject TapToNextEffect;

		public GameObject FirstClearPrefab;
		public GameObject ChallengeClearPrefab;
		public GameObject PlayerLevelupPrefab;
		public GameObject MasterSkillLevelupPrefab;
		public GameObject Result2Prefab;

		private RectTransform canvasTransform;
		private bool firstClear;
		private List<dmResult1Challenge> clearChallenges = new List<dmResult1Challenge>();
		private List<MasterSkillData> masterSkills = new List<MasterSkillData>();
		private bool done_;
		/// <summary>
		/// Set by a click on ClickTarget and never reset, so after one click every remaining step
		/// is fast-forwarded.
		/// </summary>
		private bool skip_;

		public bool done  {  get {  return done_;  }  }

        /// <summary>
        /// The win result lists may be shorter than the challenge list; an index past the end reads
        /// as false.
        /// </summary>
        static private bool GetBoolValue(List<bool> boolarray, int index)
		{
			if(index >= boolarray.Count)
				return false;

			return boolarray[index];
		}

        void Start()
        {
			var quest = dmQuest.Instance;
			canvasTransform = quest.uiCanvas.GetComponent<RectTransform>();
			ClickTarget.onClick.AddListener(OnClick);

			Title.text = quest.spec.nameWithDegree(quest.degree);
			CaptionText.text = quest.spec.caption;
			firstClear = quest.WinResult.firstClearFee;

			// チャレンジ．
			int challengeIndex = 0;
			for(challengeIndex = 0; challengeIndex < quest.degree.challenges.Count; challengeIndex ++)
			{
				var challengedata = quest.degree.challenges[challengeIndex];
				var data = new ChallengeData(challengeIndex, challengedata);
				Challenge[challengeIndex].SetData(data, GetBoolValue(quest.WinResult.challenges, challengeIndex), GetBoolValue(quest.WinResult.firstChallenges, challengeIndex));
				if(Challenge[challengeIndex].clear)
					clearChallenges.Add(Challenge[challengeIndex]);
			}
			// challengeIndex carries on from the last filled slot, so only unused slots are
			// hidden.
			for(;challengeIndex < Challenge.Length;challengeIndex ++)
				Challenge[challengeIndex].SetInvisible();

			// マスタースキル．
			int numSkill = 0;
			var exptable = dmParams.MasterSkillExpTable();
			foreach(var masterskill in quest.deck.masterskills())
			{
				// Before exp comes from the pre-quest player snapshot, after exp from the deck's
				// current value, and the gained amount from the win result.
				if(masterskill != null)
					masterSkills.Add(new MasterSkillData(MasterSkill[numSkill], masterskill, exptable, quest.WinResult.beforePlayer.masterskill(masterskill.no).exp, masterskill.exp, quest.WinResult.masterskillexp));
				else
					MasterSkill[numSkill].SetInvisible();

				// Advances for null entries too, keeping each panel aligned with its deck slot.
				numSkill ++;
			}

			StartCoroutine(ActionTimeline());
		}

        void Update()
        {
        }

        IEnumerator ActionTimeline()
        {
			yield return new WaitForSecondsRealtime(0.5f);

			ClearStumpEffect.SetActive(true);
			yield return new WaitForSecondsRealtime(1.0f);

			// 初回クリア報酬．
			if(firstClear && FirstClearPrefab != null)
			{
				// Hides the panels' sprite effects while a popup covers them and restores them
				// after it closes; each popup below is wrapped the same way.
				SetSpriteStudioEffect(false);
				yield return FirstClearDialogWork();
				SetSpriteStudioEffect(true);
			}

			// チャレンジクリア．
			foreach(var challenge in clearChallenges)
			{
				challenge.SetClearEffectVisible();
				// Once skipped, the half-second pause stays only for challenges that were newly
				// cleared.
				if(!skip_ || challenge.clearNow)
					yield return new WaitForSecondsRealtime(0.5f);
			}
			// チャレンジクリア報酬．
			if(ChallengeClearPrefab != null && clearChallenges != null && clearChallenges.Exists(c => c.clearNow))
			{
				SetSpriteStudioEffect(false);
				yield return FirstChallengeDialogWork();
				SetSpriteStudioEffect(true);
			}

			// プレイヤー経験値．
			Player.StartEffect(null);
			while(!Player.done)
			{
				if(skip_)
					Player.SetEnd();
				yield return null;
			}

			if(Player.isLevelup && PlayerLevelupPrefab != null)
			{
				SetSpriteStudioEffect(false);
				yield return PlayerLevelupDialogWork();
				SetSpriteStudioEffect(true);
			}

			// マスタースキル経験値．
			var skilllevelup = new List<MasterSkillData>();
			// Level-ups are recorded before the gauges start; each panel sees its start request in
			// its next Update.
			foreach(var skill in masterSkills)
			{
				if(skill.isLevelUp)
					skilllevelup.Add(skill);

				skill.SetAnimStart();
			}

			// Polls every frame until all skills report done; with no master skills the loop ends
			// at once.
			bool waitforanim = true;
			while(waitforanim)
			{
				waitforanim = false;
				foreach(var skill in masterSkills)
				{
					if(!skill.isDone)
						waitforanim = true;
				}

				if(skip_)
				{
					// While skipping, every slot is told to end each frame; a panel whose
					// coroutine has not started yet ignores it and is ended on a later frame.
					foreach(var masterskill in MasterSkill)
						masterskill.SetAnimEnd();
				}

				if(waitforanim)
					yield return null;
			}

			// スキルレベルアップ．
			if(skilllevelup.Count > 0 && MasterSkillLevelupPrefab != null)
			{
				SetSpriteStudioEffect(false);
				yield return SkillLevelupDialogWork(skilllevelup);
				SetSpriteStudioEffect(true);
			}

			TapToNextEffect.SetActive(true);
			// If the player has already clicked, this wait ends at once.
			while(!skip_)
			{
				yield return null;
			}

			done_ = true;
        }

		/// <summary>
		/// Each popup helper spawns its prefab under the quest canvas, polls that popup's own done
		/// flag every frame and destroys it afterwards.
		/// </summary>
		private IEnumerator FirstClearDialogWork()
		{
			var dialog = Instantiate(FirstClearPrefab, canvasTransform);
			var script = dialog.GetComponent<dmResult1FirstClear>();
			while(!script.done)
				yield return null;
			Destroy(dialog);
		}
		private IEnumerator FirstChallengeDialogWork()
		{
			var dialog = Instantiate(ChallengeClearPrefab, canvasTransform);
			var script = dialog.GetComponent<dmResult1FirstChallenge>();
			while(!script.done)
				yield return null;
			Destroy(dialog);
		}
		private IEnumerator PlayerLevelupDialogWork()
		{
			var dialog = Instantiate(PlayerLevelupPrefab, canvasTransform);
			var script = dialog.GetComponent<dmResult1PlayerLevelup>();
			// Setup runs right after Instantiate, before the popup's Start.
			script.Setup(Player);
			while(!script.done)
				yield return null;
			Destroy(dialog);
		}
		private IEnumerator SkillLevelupDialogWork(List<MasterSkillData> skilllevelup)
		{
			var dialog = Instantiate(MasterSkillLevelupPrefab, canvasTransform);
			var script = dialog.GetComponent<dmResult1MasterSkillLevelup>();
			script.Setup(skilllevelup);
			while(!script.done)
				yield return null;
			Destroy(dialog);
		}

		/// <summary>
		/// Covers the player panel and every challenge and master skill slot, hidden ones included.
		/// </summary>
		private void SetSpriteStudioEffect(bool visible)
		{
			Player.SetSpriteStudioEffect(visible);
			foreach(var x in Challenge)
				x.SetSpriteStudioEffect(visible);
			foreach(var x in MasterSkill)
				x.SetSpriteStudioEffect(visible);
		}

		private void OnClick()
		{
			skip_ = true;
		}
	}
}
