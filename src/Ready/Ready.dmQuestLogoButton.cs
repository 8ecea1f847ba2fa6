/*
 * A quest button that shows a title and a logo loaded in the background. When the quest, or the
 * first child of a group quest, has a condition, it also shows a remaining-time countdown
 * refreshed about once a second. Once the end time passes, the button sets its status to Hidden
 * unless debug display is on.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System;
using System.Collections.Generic;


namespace Ready
{
	public class dmQuestLogoButton : dmQuestButton
	{
		public Image LogoImage;
		public TextMeshProUGUI TitleText;
		public TextMeshProUGUI RemainTimeText;

		private DateTime? endDate;
		/// <summary>
		/// Time.time at which the countdown next refreshes; 0 disables refreshing.
		/// </summary>
		private float update_remaintime;


		protected override void Initialize()
		{
			base.Initialize();
			TitleText.text = spec.name;
			LogoImage.gameObject.SetActive(false);

			// A group quest without its own condition uses its first child's renew date.
			if (spec.condition != null)
			{
				endDate = spec.condition.renewDate;
			}
			else if (spec.kind == dmQuestData.Kind.Group && spec.group.childData.Count > 0 && spec.group.childData[0].condition != null)
			{
				endDate = spec.group.childData[0].condition.renewDate;
			}
			if (endDate != null)
			{
				UpdateRemainText();
				update_remaintime = Time.time + 1;
			}
			else
			{
				if (RemainTimeText != null)
				{
					RemainTimeText.gameObject.SetActive(false);
				}
				update_remaintime = 0;
			}

			StartCoroutine(LoadIconImage());
		}

		IEnumerator LoadIconImage()
		{
			var res = dmResourcePath.Parse(spec.icon, "questicon/");
			// The logo stays hidden unless loading reports success.
			yield return res.LoadImage(LogoImage, (r) =>
			{
				if (r)
				{
					LogoImage.gameObject.SetActive(true);
				}
			});
		}

		protected override void Execute()
		{
			if (update_remaintime != 0 && Time.time >= update_remaintime)
			{
				UpdateRemainText();
			}
		}

		/// <summary>
		/// 残り時間を更新する
		/// 終了時刻を超えている場合は非表示
		/// </summary>
		void UpdateRemainText()
		{
			if (RemainTimeText == null)
			{
				update_remaintime = 0;
				return;
			}

			// Past the end date, the text shows a finished label when debugDisplay is on;
			// otherwise the button's status becomes Hidden.
			if (endDate.Value < DateTime.Now)
			{
				if (Config.Get().debugDisplay)
				{
					RemainTimeText.text = "終了";
				}
				else
				{
					UpdateStatus(dmQuestData.Status.Hidden);
				}
				return;
			}

			RemainTimeText.text = "あと" + TimeFormatter.RemainTime(endDate.Value - DateTime.Now);

			update_remaintime = Time.time + 1;
		}

		protected override string LockString()
		{
			if (!string.IsNullOrEmpty(spec.lockString))
			{
				return spec.lockString;
			}
			return "召喚後に解放";
		}
	}
}
