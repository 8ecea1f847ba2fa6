/*
 * Popup that describes a master skill. Setup hands over the skill data. The Start coroutine
 * prepares the range sprite and texture and waits for the data. It then fills name, level, cost,
 * explanation and range through dmAbilityRangeDrawer, and finally loads the icon from an asset
 * bundle.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class dmMasterSkillDialog : MonoBehaviour
{
	public TextMeshProUGUI NameText;
	public TextMeshProUGUI LevelText;
	public TextMeshProUGUI CostText;
	public TextMeshProUGUI ExplainText;
	public Image IconImage;
	public Image RangeImage;
	public TextMeshProUGUI RangeText;
	public Sprite AllRangeAttackSprite;
	public Sprite AllRangeHealSprite;
	public Button CloseButton;

	private dmMasterSkillData spec;

	Texture2D range_texture = null;
	Sprite range_sprite = null;

	public void Setup(dmMasterSkillData spec)
	{
		this.spec = spec;
	}

	// Start is called before the first frame update
	IEnumerator Start()
    {
		// This runs before the wait, so the range sprite and texture exist when SetRange draws
		// into them.
		dmAbilityRangeDrawer.InitRange(out range_sprite, out range_texture);

		CloseButton.onClick.AddListener(OnClick);

		while(spec == null) yield return null;

		NameText.text = spec.name;
		LevelText.text = spec.level.ToString();
		CostText.text = spec.cost(0).ToString();
		ExplainText.text = spec.formattedExplain;

		var ability = dmAbilityRangeDrawer.MaxAbilityRange(spec.abilities);
		dmAbilityRangeDrawer.SetRange(ability, 1, dmChipPos.zero, RangeImage, range_sprite, range_texture, true, AllRangeAttackSprite, AllRangeHealSprite);
		dmAbilityRangeDrawer.SetRangeText(null, ability, RangeText);

		// The icon load comes last, so the text fields are already filled while the bundle loads.
		yield return dmBundleManager.Get().LoadImage("mastericon/", spec.icon_bundle_name, spec.icon_asset_name, IconImage);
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
			Destroy(this.gameObject, 0.3f);
		}
		else
		{
			Destroy(this.gameObject);
		}
	}
}
