/*
 * Draws one summon choice icon in the lobby. Setup stores the choice, wires the child button to
 * report it to the lobby, and applies the selection look. UpdateSelection uses the button found by
 * Setup, so it must run after Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Summon
{
	public class dmLobbySelectIcon : MonoBehaviour
	{
		public dmSummonData spec { get { return spec_; } }

		public void Setup(dmLobby lobby, dmSummonData spec, Sprite icon, bool selected)
		{
			spec_ = spec;
			// アイコンを設定
			if (icon != null)
				iconImage.sprite = icon;
			// 切替ボタンを設定
			button = GetComponentInChildren<Button>();
			// Reads the field spec_ when clicked, so it reports whatever Setup last stored.
			button.onClick.AddListener(() =>
			{
				// 召喚切替イベントを通知
				lobby.OnClickSelectIcon(spec_);
			});
			// 選択状態表示
			UpdateSelection(selected);
		}

		/// <summary>選択状態を更新する。</summary>
		public void UpdateSelection(bool selected)
		{
			// The selected icon cannot be clicked again; only the other icons can switch the
			// summon.
			button.interactable = !selected;
			// マスク色を適応
			maskImage.color = GetMaskColor(selected);
			// Selected icons are drawn at scale 1.0 with a fully clear mask; the others at 0.9
			// under a half-transparent black mask.
			transform.localScale = GetScale(selected);
		}

        private Color GetMaskColor(bool selected)
        {
            if (selected) return selectedColor;
            return nonselectedColor;
        }

        private Vector3 GetScale(bool selected)
        {
			float factor = GetScaleFactor(selected);
			return new Vector3(factor, factor, factor);

        }

        private float GetScaleFactor(bool selected)
        {
            return selected ? 1.0f : 0.9f;
        }

		/// <summary>
		/// マスク色。
		/// </summary>
		[SerializeField] private static Color selectedColor = new Color(0, 0, 0, 0);

		/// <summary>
		/// マスク色。
		/// </summary>
		[SerializeField] private static Color nonselectedColor = new Color(0, 0, 0, 0.5f);


		public Image iconImage;
		public Image maskImage;
		private Button button;
		/// <summary>選択肢の内容。</summary>
		private dmSummonData spec_;
    }
}
