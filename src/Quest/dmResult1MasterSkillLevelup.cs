/*
 * Popup listing the master skills that levelled up. The dialog calls Setup right after creating
 * it, which activates the child named after the skill count and fills its boxes in order. Only a
 * click sets done; the animation-end callback does not.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Quest
{
    public class dmResult1MasterSkillLevelup : MonoBehaviour
    {
		private bool done_;

		public bool done  {  get {  return done_;  }  }

		public void Setup(List<dmResult1Dialog.MasterSkillData> skilldata)
		{
			if(skilldata == null || skilldata.Count == 0)
				return;

			var box = FindBox(skilldata.Count);
			box.gameObject.SetActive(true);
			var script = box.GetComponentsInChildren<dmResult1MasterSkillLevelupBox>();
			// Boxes and skills are paired by the order the boxes are found under the chosen child.
			for(int i = 0; i < script.Length; i ++)
				script[i].Setup(skilldata[i]);
		}

		private GameObject FindBox(int num)
		{
			var tmp = transform.Find(num.ToString());
			return tmp != null ? tmp.gameObject : null;
		}

        // Start is called before the first frame update
        void Start()
        {
			dmQuest.Instance.winSe.PlaySkillLevelup();

			GetComponentInChildren<Button>().onClick.AddListener(OnClick);

			var sscroot = GetComponentInChildren<Script_SpriteStudio_Root>();
			sscroot.AnimationPlay(-1, -1, -1);
			sscroot.FunctionPlayEnd = OnAnimationEnd;
		}

        // Update is called once per frame
        void Update()
        {
        }

		bool OnAnimationEnd(Script_SpriteStudio_Root InstanceRoot, GameObject ObjectControl)
		{
			return true;
		}

		void OnClick()
		{
			done_ = true;
		}

	}
}
