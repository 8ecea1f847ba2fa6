/*
 * Serializable group of text fields that shows an active or passive skill's name, ruby, level and
 * explanation, and toggles Box. Active skills also show their maximum gauge, while passive ones
 * hide the gauge text, and a null skill hides the box. LevelText, ExplainText and GaugeText are
 * optional; Box, NameText and RubyText must be assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class dmSkillBox
{
	public GameObject Box;
	public TextMeshProUGUI NameText;
	public TextMeshProUGUI RubyText;
	public TextMeshProUGUI LevelText;
	public TextMeshProUGUI ExplainText;
	public TextMeshProUGUI GaugeText;

	public void Set(dmActiveSkillData skill, bool withLevelWord = true)
	{
		if( skill == null ) {
			Reset();
			return;
		}
		Set( skill.name, skill.ruby, skill.level, skill.formattedExplainText, skill.maxSkillGauge, withLevelWord );
	}

	public void Set(dmPassiveSkillData skill, bool withLevelWord = true)
	{
		if( skill == null ) {
			Reset();
			return;
		}
		Set(skill.name, skill.ruby, skill.level, skill.formattedExplainText, withLevelWord);
	}

	public void Set(string name, string ruby, int level, string explain, bool withLevelWord = true)
	{
		NameText.text = name;
		RubyText.text = ruby;
		if( LevelText != null ) {
			// With withLevelWord, level 5 shows as "Lv5"; without it, as "5".
			LevelText.text = (withLevelWord ? "Lv" : string.Empty) + level.ToString();
		}
		if( ExplainText != null ) {
			ExplainText.text = explain;
		}
		if( GaugeText != null ) {
			// The gauge is hidden here so a box reused after showing an active skill does not keep
			// the old gauge visible.
			GaugeText.gameObject.SetActive(false);
		}
		Box.SetActive(true);
	}

	public void Set(string name, string ruby, int level, string explain, int gauge, bool withLevelWord = true)
	{
		NameText.text = name;
		RubyText.text = ruby;
		if( LevelText != null ) {
			LevelText.text = (withLevelWord ? "Lv" : string.Empty) + level.ToString();
		}
		if( ExplainText != null ) {
			ExplainText.text = explain;
		}
		if( GaugeText != null ) {
			GaugeText.text = gauge.ToString();
			GaugeText.gameObject.SetActive(true);
		}
		Box.SetActive(true);
	}

	public void Reset()
	{
		Box.SetActive(false);
	}
}
