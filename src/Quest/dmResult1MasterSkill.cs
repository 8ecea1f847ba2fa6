/*
 * Displays one master skill's exp gain as an icon, a gained-exp count and a fill gauge, driven by
 * the MasterSkillData passed to Setup. Update initializes the panel once data arrives and starts
 * the gauge coroutine when the data carries a start request. The coroutine marks the data done
 * when it finishes, and SetAnimEnd jumps straight to the final state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
    public class dmResult1MasterSkill : MonoBehaviour
    {
		public Image IconImage;
		public TextMeshProUGUI ExpText;
		public Image ExpGaugeImage;
		public GameObject LevelupView;
		public GameObject LevelupEffect;

		private dmResult1Dialog.MasterSkillData data_;
		private Coroutine animRoutine_;
		private bool initialized_;
		private List<GameObject> autocloselist = new List<GameObject>();
		private List<GameObject> sselist = new List<GameObject>();

		public void Setup(dmResult1Dialog.MasterSkillData data)
		{
			data_ = data;
			initialized_ = false;
		}

        // Start is called before the first frame update
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
			if(!initialized_ && data_ != null)
				Initialize();

			// ClearAnimStart consumes the request so the coroutine starts only once.
			if(data_ != null && data_.isAnim)
			{
				data_.ClearAnimStart();
				animRoutine_ = StartCoroutine(PlayGetExpAnim());
			}

		}

		void Initialize()
        {
			StartCoroutine(LoadIcon());

            CalcWidth(data_.beforeLevel, data_.beforeExp*1.0f/data_.beforeMaxExp);
            ExpText.text = "0";
            initialized_ = true;

        }
        IEnumerator LoadIcon()
        {
            yield return dmBundleManager.Get().LoadImage("mastericon/", data_.bundle, data_.icon, IconImage);
        }

		IEnumerator PlayGetExpAnim()
		{
			int level = data_.beforeLevel;
			float ratio = data_.beforeExp*1.0f/data_.beforeMaxExp;

			bool levelup = false;
			// Steps from the before level and ratio toward the after values over 0.8, reporting
			// each level crossed through levelup.
			dmGaugeBehaviour gauge = new dmGaugeBehaviour(level, ratio, data_.afterLevel, data_.afterExp*1.0f/data_.afterMaxExp, 0.8f);
			while(gauge.Update(ref level, ref ratio, ref levelup))
			{
				CalcWidth(level, ratio);
				if(levelup)
					MakeLevelupEffect(level < data_.afterLevel);
				yield return null;
			}

            ExpText.text = data_.getExp.ToString();
			ExpGaugeImage.fillAmount = data_.afterExp * 1.0f / data_.afterMaxExp;

			data_.SetAnimDone();
		}

		public void SetAnimEnd()
		{
			// Acts only once Update has started the coroutine, then jumps the gauge to the after
			// level and ratio.
			if(animRoutine_ != null)
			{
				StopCoroutine(animRoutine_);
				animRoutine_ = null;

				var level = data_.afterLevel;
			    var ratio = data_.afterExp * 1.0f / data_.afterMaxExp;
			    CalcWidth(level, ratio);
			    data_.SetAnimDone();
			}
		}

		/// <summary>
		/// Shows exp gained so far: the total for level and ratio minus the pre-quest total,
		/// floored at 0. E.g. totalexp 120, span 50, ratio 0.5 gives 145; with beforeTotal 130 it
		/// shows 15. At the cap it shows 0 and a full gauge.
		/// </summary>
		private void CalcWidth(int level, float ratio)
        {
            if (level == dmParams.MaxMasterSkillLevel)
            {
                ExpText.text = "0";
                ExpGaugeImage.fillAmount = 1;
            }
            else
            {
				var curlevel = data_.levelupTable.level(level + 1);
                var prelevel = data_.levelupTable.level(level);
				var totalexp = prelevel.totalexp + Mathf.CeilToInt(curlevel.exp * ratio);
				var addexp = totalexp - data_.beforeTotal;
				if(addexp < 0)
					addexp = 0;
                ExpText.text = (addexp).ToString();
                ExpGaugeImage.fillAmount = ratio;
            }
        }

		private void MakeLevelupEffect(bool autoclose)
		{
			var levelup = GameObject.Instantiate(LevelupEffect, LevelupView.transform);
			levelup.SetActive(true);
			if(autoclose)
				autocloselist.Add(levelup);
			else
				sselist.Add(levelup);
		}

		public void SetSpriteStudioEffect(bool visible)
		{
			foreach(var x in sselist)
				x.SetActive(visible);
		}

		public void SetInvisible()
		{
			this.gameObject.SetActive(false);
		}
	}
}
