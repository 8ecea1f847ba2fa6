/*
 * Shows the player's level as text, as digit sprites or both. It also shows the experience
 * progress within the current level as a bar width and a radial fill.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class dmPlayerLevelWindow : MonoBehaviour
{
	public TextMeshProUGUI LevelText;
	public List<Image> LevelImage;
	public List<Sprite> LevelNumberSprites;
	public Image BarGaugeImage;
	public Image RoundGaugeImage;
	public float BarGaugeWidth = 203.0f;

	// Start is called before the first frame update
	void Start()
	{
		Initialize();
	}

	// Update is called once per frame
	void Update()
	{
	}

	void Initialize()
	{
		var player = dmPlayer.Instance;

		if(LevelText != null)
		{
			LevelText.text = player.level.ToString();
		}

		if(LevelImage != null && LevelImage.Count > 0)
		{
			var level = player.level;
			for(var i = 0; i < LevelImage.Count; i++)
			{
				// Images are filled from the lowest digit up: level 45 with three images gives 5,
				// 4, 0.
				int n = level % 10;
				LevelImage[i].sprite = LevelNumberSprites[n];
				level /= 10;
			}

			// Hides leading zeros from the highest image down and stops at the first nonzero
			// digit. Index 0 is never checked, so the ones digit always stays visible.
			for(var i = LevelImage.Count - 1; i > 0; i--)
			{
				if(LevelImage[i].sprite == LevelNumberSprites[0])
				{
					LevelImage[i].gameObject.SetActive(false);
				}
				else
				{
					break;
				}
			}
		}

		if(BarGaugeImage != null)
		{
			BarGaugeImage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, GetExpRatio() * BarGaugeWidth);
		}
		if(RoundGaugeImage != null)
		{
			RoundGaugeImage.fillAmount = GetExpRatio();
		}
	}

	float GetExpRatio()
	{
		var player = dmPlayer.Instance;

		if(player.level == dmParams.MaxPlayerLevel) return 1.0f;

		var table = dmParams.PlayerTable();
		var prev = table.level(player.level);
		var next = table.level(player.level+1);

		// Example: prev.totalexp 100, next.totalexp 250 and player.exp 175 give diff 150, exp 75
		// and a ratio of 0.5. Before the division, exp is clamped into 0..diff.
		int diff = next.totalexp - prev.totalexp;
		int exp = player.exp - prev.totalexp;
		if(exp < 0) exp = 0;
		if(exp > diff) exp = diff;

		return exp * 1.0f / diff;
	}
}
