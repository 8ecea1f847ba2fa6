/*
 * Shows the reward popup for challenges cleared for the first time in this quest. Start hides all
 * count labels, stops the sprite animation and lists the first reward of each newly cleared
 * challenge. Load then fetches those reward icons, picks a one-, two- or three-reward layout from
 * how many icons loaded, and plays the matching animation. done turns true when the animation
 * ends, when no icon loaded, or on any click, which also stops a load still running.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

namespace Quest
{
    public class dmResult1FirstChallenge : MonoBehaviour
    {
		/// <summary>
		/// One reward to show, with the index of its challenge, used to pick that challenge's
		/// number image.
		/// </summary>
		class ChallengeData
		{
			public int index;
			public dmRewardData reward;

			public ChallengeData(int index, dmRewardData reward)
			{
				this.index = index;
				this.reward = reward;
			}
		}
		public TextMeshPro Number1Text1;
		public TextMeshPro Number2Text1, Number2Text2;
		public TextMeshPro Number3Text1, Number3Text2, Number3Text3;
		public List<Texture2D> NumberTextTextures;
		public Texture2D NullImage;

		private bool done_;
		private Coroutine loadRoutine_;

		public bool done  {  get {  return done_;  }  }

        void Start()
        {
			GetComponentInChildren<Button>().onClick.AddListener(OnClick);

			Number1Text1.gameObject.SetActive(false);
			Number2Text1.gameObject.SetActive(false);
			Number2Text2.gameObject.SetActive(false);
			Number3Text1.gameObject.SetActive(false);
			Number3Text2.gameObject.SetActive(false);
			Number3Text3.gameObject.SetActive(false);

			var sscRoot = GetComponentInChildren<Script_SpriteStudio_Root>();
			sscRoot.FlagAnimationStopInitial = false;
			sscRoot.AnimationStop();

			var quest = dmQuest.Instance;
			var challenges = quest.degree.challenges;
			var winresult = quest.WinResult;
			var loadfees = new List<ChallengeData>();
			// Only indexes present in both lists are read; a challenge counts only if its
			// first-clear flag is set and it has at least one fee, and only fees[0] is shown.
			for(int i = 0; i < Mathf.Min(challenges.Count, winresult.firstChallenges.Count); i ++)
			{
				if(winresult.firstChallenges[i] == true && challenges[i].fees != null && challenges[i].fees.Count > 0)
					loadfees.Add(new ChallengeData(i, challenges[i].fees[0]));
			}

			loadRoutine_ = StartCoroutine(Load(loadfees));
		}

		IEnumerator Load(List<ChallengeData> fees)
		{
			var textures = new List<Texture2D>();
			foreach(var fee in fees)
			{
				// Each load is awaited in turn; a load that yields no texture adds nothing, so
				// textures can end up shorter than fees.
				yield return fee.reward.resource.Load<Texture2D>(
					delegate(Texture2D t, bool r, string m)
					{
						if(t != null)
							textures.Add(t);
					}
				);
			}

			if(textures.Count == 0)
			{
				done_ = true;
				yield break;
			}

			// Material slots 1 to 3 hold reward icons and 4 to 6 the matching number images, with
			// NullImage in unused slots; a single reward sits in the middle slot 2 with its number
			// in slot 5.
			if(textures.Count == 1)
			{
				Number1Text1.gameObject.SetActive(true);
				Number1Text1.text = fees[0].reward.isDisplayNumber ? "x" + fees[0].reward.number.ToString() : string.Empty;

				SetSpriteStudioAnim(1, NullImage);
				SetSpriteStudioAnim(2, textures[0]);
				SetSpriteStudioAnim(3, NullImage);

				SetSpriteStudioAnim(4, NullImage);
				SetSpriteStudioAnim(5, NumberTextTextures[fees[0].index]);
				SetSpriteStudioAnim(6, NullImage);
			}
			else if(textures.Count == 2)
			{
				Number2Text1.gameObject.SetActive(true);
				Number2Text2.gameObject.SetActive(true);
				Number2Text1.text = fees[0].reward.isDisplayNumber ? "x" + fees[0].reward.number.ToString() : string.Empty;
				Number2Text2.text = fees[1].reward.isDisplayNumber ? "x" + fees[1].reward.number.ToString() : string.Empty;

				SetSpriteStudioAnim(1, textures[0]);
				SetSpriteStudioAnim(2, textures[1]);
				SetSpriteStudioAnim(3, NullImage);

				SetSpriteStudioAnim(4, NumberTextTextures[fees[0].index]);
				SetSpriteStudioAnim(5, NumberTextTextures[fees[1].index]);
				SetSpriteStudioAnim(6, NullImage);
			}
			else
			{
				Number3Text1.gameObject.SetActive(true);
				Number3Text2.gameObject.SetActive(true);
				Number3Text3.gameObject.SetActive(true);
				Number3Text1.text = fees[0].reward.isDisplayNumber ? "x" + fees[0].reward.number.ToString() : string.Empty;
				Number3Text2.text = fees[1].reward.isDisplayNumber ? "x" + fees[1].reward.number.ToString() : string.Empty;
				Number3Text3.text = fees[2].reward.isDisplayNumber ? "x" + fees[2].reward.number.ToString() : string.Empty;

				SetSpriteStudioAnim(1, textures[0]);
				SetSpriteStudioAnim(2, textures[1]);
				SetSpriteStudioAnim(3, textures[2]);

				SetSpriteStudioAnim(4, NumberTextTextures[fees[0].index]);
				SetSpriteStudioAnim(5, NumberTextTextures[fees[1].index]);
				SetSpriteStudioAnim(6, NumberTextTextures[fees[2].index]);
			}
			dmQuest.Instance.winSe.PlayChallengeFee();

			var sscroot = GetComponentInChildren<Script_SpriteStudio_Root>();
			// The animation index is the loaded icon count minus one; the play-end callback then
			// finishes the popup.
			sscroot.AnimationPlay((textures.Count - 1), 1, -1);
			sscroot.FunctionPlayEnd = OnPlayEnd;

			// Cleared so a later click does not stop a coroutine that has already finished.
			loadRoutine_ = null;
		}

		bool OnPlayEnd(Script_SpriteStudio_Root InstanceRoot, GameObject ObjectControl)
		{
			done_ = true;
			return true;
		}

		/// <summary>
		/// Applies the texture to material slot i on every sprite root under this popup.
		/// </summary>
		private void SetSpriteStudioAnim(int i, Texture2D texture)
		{
			var ssc_list = GetComponentsInChildren<Script_SpriteStudio_Root>();
			foreach(Script_SpriteStudio_Root sscRoot in ssc_list)
			{
				sscRoot.TextureChangeTableMaterial(i, texture);
			}
		}

		void OnClick()
		{
			// Unlike the first-clear popup, a click closes this one at any time, even mid-load.
			if(loadRoutine_ != null)
			{
				StopCoroutine(loadRoutine_);
				loadRoutine_ = null;
			}
			done_ = true;
		}


	}
}
