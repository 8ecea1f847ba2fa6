/*
 * A tab button for a quest tab that shows either a loaded icon or the tab title. It swaps its
 * background sprite and highlight between the selected and normal states. Setup stores the tab and
 * click callback, the next Update builds the view, and a click passes this button to the callback
 * once a tab is set.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System;
using System.Collections.Generic;


namespace Ready
{
	[RequireComponent(typeof(Image))]
	public class dmQuestTabButton : MonoBehaviour
	{
		public TextMeshProUGUI NameText;
		public Image IconImage;
		public Image IconShadowImage;
		public Color NormalColor = Color.white;
		public Color SelectColor = new Color(1.000f, 0.9607843f, 0.50980395f);
		public Sprite NormalSprite;
		public Sprite SelectSprite;

		dmQuestTab tab_;
		Action<dmQuestTabButton> call_;

		/// <summary>
		/// selected_ is kept so the state can be reapplied after a rebuild or a late icon load;
		/// useimage_ chooses between icon and text highlighting.
		/// </summary>
		bool selected_ = false;
		bool useimage_ = false;
		bool initialized_ = false;

		public dmQuestTab tab
		{
			get { return tab_; }
		}

		public void Setup(dmQuestTab tab, Action<dmQuestTabButton> call)
		{
			tab_ = tab;
			call_ = call;
			initialized_ = false;
		}

		public void SetSelected()
		{
			// Icon tabs show selection by hiding the shadow; text tabs show it by recoloring the
			// name.
			if (useimage_)
			{
				IconShadowImage.gameObject.SetActive(false);
			}
			else
			{
				NameText.color = SelectColor;
			}
			GetComponent<Image>().sprite = SelectSprite;
			selected_ = true;
		}

		public void SetNormal()
		{
			if (useimage_)
			{
				IconShadowImage.gameObject.SetActive(true);
			}
			else
			{
				NameText.color = NormalColor;
			}
            GetComponent<Image>().sprite = NormalSprite;
			selected_ = false;
		}
		
		void Start()
		{
			GetComponent<Button>().onClick.AddListener(OnClick);
		}

		void Update()
		{
			if (!initialized_ && tab_ != null)
			{
				Initialize();
			}
		}
		
		void Initialize()
		{
			if (tab.icon != null)
			{
				useimage_ = true;
				NameText.text = string.Empty;
				StartCoroutine(LoadIcon());
			}
			else
			{
				useimage_ = false;
				NameText.text = tab_.title;
				IconImage.gameObject.SetActive(false);
				IconShadowImage.gameObject.SetActive(false);
			}
			UpdateUI();
			initialized_ = true;
		}
		
		void UpdateUI()
		{
			if (selected_)
			{
				SetSelected();
			}
			else
			{
				SetNormal();
			}
		}

		IEnumerator LoadIcon()
		{
			// When the sprite arrives, both images take it at native size, and the current state
			// is reapplied so the shadow matches the selection.
			yield return dmBundleManager.Get().LoadSprite(tab.icon_resource, (s,r,m) =>
			{
				IconImage.sprite = s;
				IconImage.SetNativeSize();
				IconShadowImage.sprite = s;
				IconShadowImage.SetNativeSize();
				UpdateUI();
			});
		}

		void OnClick()
		{
			if (call_ != null && tab_ != null)
			{
				call_(this);
			}
		}
	}

}
