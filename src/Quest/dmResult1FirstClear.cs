/*
 * Shows the first-clear reward popup for the current degree. Start hides the count labels and
 * stops the sprite animation, and if the degree has no first-clear fees it finishes at once.
 * Otherwise Load fills up to three icon slots, writes the count labels and plays the layout
 * animation for the reward count. done turns true when that animation ends or on a click, but
 * clicks are ignored until Load has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
    public class dmResult1FirstClear : MonoBehaviour
    {
		public TextMeshPro Number1Text1;
		public TextMeshPro Number2Text1, Number2Text2;
		public TextMeshPro Number3Text1, Number3Text2, Number3Text3;
		public Texture2D NullImage;
		private bool loaded_;
		private bool done_;

		public bool done  {  get {  return done_;  }  }

        // Start is called before the first frame update
        void Start()
        {
			var btn = GetComponentInChildren<Button>();
			if(btn != null)
				btn.onClick.AddListener(OnClick);

			var sscRoot = GetComponentInChildren<Script_SpriteStudio_Root>();
			sscRoot.FlagAnimationStopInitial = true;
			sscRoot.AnimationStop();

			var quest = dmQuest.Instance;
			var fees = quest.degree.firstClearFees.fees;
			if(fees == null || fees.Count == 0)
			{
				done_ = true;
				return;
			}

			Number1Text1.gameObject.SetActive(false);
			Number2Text1.gameObject.SetActive(false);
			Number2Text2.gameObject.SetActive(false);
			Number3Text1.gameObject.SetActive(false);
			Number3Text2.gameObject.SetActive(false);
			Number3Text3.gameObject.SetActive(false);

			StartCoroutine(Load(fees));
		}

		IEnumerator Load(List<dmRewardData> fees)
		{
			// One reward goes in the middle slot 2 with slots 1 and 3 blanked; two take slots 1
			// and 2 with slot 3 blanked; three or more fill all three slots and further rewards
			// are not shown.
			if(fees.Count == 1)
			{
				ResetIcon(1);
				ResetIcon(3);
				yield return LoadIcon(2, fees[0]);
			}
			else
			if(fees.Count == 2)
			{
				ResetIcon(3);
				yield return LoadIcon(1, fees[0]);
				yield return LoadIcon(2, fees[1]);
			}
			else
			{
				yield return LoadIcon(1, fees[0]);
				yield return LoadIcon(2, fees[1]);
				yield return LoadIcon(3, fees[2]);
			}

			// Count labels follow the same three cases, each showing "x" and the number only when
			// the reward asks for it.
			if(fees.Count == 1)
			{
				Number1Text1.gameObject.SetActive(true);
				Number1Text1.text = fees[0].isDisplayNumber ? "x" + fees[0].number.ToString() : string.Empty;
			}
			else
            if(fees.Count == 2)
			{
				Number2Text1.gameObject.SetActive(true);
				Number2Text2.gameObject.SetActive(true);
				Number2Text1.text = fees[0].isDisplayNumber ? "x" + fees[0].number.ToString() : string.Empty;
				Number2Text2.text = fees[1].isDisplayNumber ? "x" + fees[1].number.ToString() : string.Empty;
			}
			else
			{
				Number3Text1.gameObject.SetActive(true);
				Number3Text2.gameObject.SetActive(true);
				Number3Text3.gameObject.SetActive(true);
				Number3Text1.text = fees[0].isDisplayNumber ? "x" + fees[0].number.ToString() : string.Empty;
				Number3Text2.text = fees[1].isDisplayNumber ? "x" + fees[1].number.ToString() : string.Empty;
				Number3Text3.text = fees[2].isDisplayNumber ? "x" + fees[2].number.ToString() : string.Empty;
			}
			dmQuest.Instance.winSe.PlayFirstClearFee();

			var sscroot = GetComponentInChildren<Script_SpriteStudio_Root>();
			// The layout index is the reward count minus one, so counts above 3 use the
			// three-icon layout at index 2.
			sscroot.AnimationPlay((Mathf.Min(fees.Count, 3) - 1), 1, -1);
			sscroot.FunctionPlayEnd = OnAnimationEnd;

			loaded_ = true;
		}

		bool OnAnimationEnd(Script_SpriteStudio_Root InstanceRoot, GameObject ObjectControl)
		{
			done_ = true;
			return true;
		}

		/// <summary>
		/// Waits for the icon; if no texture comes back, the slot keeps its current texture.
		/// </summary>
		IEnumerator LoadIcon(int i, dmRewardData reward)
		{
			Texture2D texture = null;
			yield return reward.resource.Load<Texture2D>(delegate(Texture2D t, bool r, string m)
			{
				 texture = t;
			});

			if(texture != null)
			{
				var ssc_list = GetComponentsInChildren<Script_SpriteStudio_Root>();
				foreach(Script_SpriteStudio_Root sscRoot in ssc_list)
				{
					sscRoot.TextureChangeTableMaterial(i, texture);
				}
			}
		}
		void ResetIcon(int i)
		{
			var ssc_list = GetComponentsInChildren<Script_SpriteStudio_Root>();
			foreach(Script_SpriteStudio_Root sscRoot in ssc_list)
			{
				sscRoot.TextureChangeTableMaterial(i, NullImage);
			}
		}

		void OnClick()
		{
			// Blocks dismissing before the icons and animation are in place.
			if(!loaded_)
				return;

			done_ = true;
		}
	}
}
