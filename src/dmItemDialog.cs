/*
 * Detail popup for an item or a reward. One of the two Create overloads instantiates the prefab
 * and stores the data. Start waits for that data, plays a view sound and fills the title and
 * explanation. A reward is looked up by genre and number in the matching data set. An unknown
 * genre or a failed lookup closes the dialog at once instead of showing empty text.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class dmItemDialog : MonoBehaviour
{
	public TextMeshProUGUI TitleText;
	public TextMeshProUGUI ExplainText;
	public Button CloseButton;

	private dmItemData item;
	private dmRewardData reward;

	public static dmItemDialog Create(dmItemDialog prefab, RectTransform parent, dmItemData item)
	{
		var dlg = Instantiate(prefab, parent);

		dlg.item = item;

		return dlg;
	}

	public static dmItemDialog Create(dmItemDialog prefab, RectTransform parent, dmRewardData reward)
	{
		var dlg = Instantiate(prefab, parent);

		dlg.reward = reward;

		return dlg;
	}

	// Use this for initialization
	IEnumerator Start ()
    {
		CloseButton.onClick.AddListener(OnClick);

		while(item == null && reward == null) yield return null;

		dmSe.Instance.PlayView();

		if(item != null)
		{
			TitleText.text = item.name;
			ExplainText.text = item.explain;
		}
		else if(reward != null)
		{
			switch(reward.genre)
			{
				case dmRewardData.Genre.Item:
					SetupItem();
					break;

				case dmRewardData.Genre.Chara:
					SetupCharacter();
					break;

				case dmRewardData.Genre.MasterSkill:
					SetupMasterSkill();
					break;

				case dmRewardData.Genre.PowerupBonus:
					SetupPowerupBonus();
					break;

				default:
					OnClick();
					break;
			}
		}
		else
		{
			OnClick();
		}
	}

	private void SetupItem()
	{
		var item = dmItemDataSet.Get().Find(reward.no);
		if(item == null)
		{
			OnClick();
			return;
		}

		TitleText.text = item.name;
		ExplainText.text = item.explain;
	}

	private void SetupCharacter()
	{
		var chara = dmElementDataSet.Get().Find(reward.no);
		if(chara == null)
		{
			OnClick();
			return;
		}

		TitleText.text = chara.name;
		ExplainText.text = chara.explain;
	}

	private void SetupMasterSkill()
	{
		var data = dmMasterSkillDataSet.Get().Find(reward.no);
		if(data == null)
		{
			OnClick();
			return;
		}

		TitleText.text = data.name;
		ExplainText.text = data.formattedExplain;
	}

	private void SetupPowerupBonus()
	{
		var bonus = dmPowerupBonusDataSet.Get().Find(reward.no);
		if(bonus == null)
		{
			OnClick();
			return;
		}

		// A powerup bonus needs a second lookup, because the title is built from the element the
		// bonus belongs to plus a fixed suffix.
		var element = dmElementDataSet.Get().Find(bonus.elementNo);
		if(element == null)
		{
			OnClick();
			return;
		}

		TitleText.text = element.name + "強化ボーナス";
		ExplainText.text = bonus.formattedExplain;
	}

	private void OnClick()
    {
		Close();
	}

	public void Close()
	{
		var animator = GetComponent<Animator>();
		if(animator != null)
		{
			animator.SetTrigger("window_close");
			// The 0.3 s delay gives the window_close animation time to play.
			Destroy(this.gameObject, 0.3f);
		}
		else
		{
			Destroy(this.gameObject);
		}
	}
}
