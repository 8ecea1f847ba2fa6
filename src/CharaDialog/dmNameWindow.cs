/*
 * Fills in the character name plate: Setup stores the values, and the first Update with a name
 * applies them once. The plate sprite follows the Friend, Enemy or Other group. The division icon
 * is hidden for Inherit, and the level plate is shown only when level or maten is positive.
 * Daemons also get maten pips and a wider level plate.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;


namespace CharaDialog
{
	public class dmNameWindow : MonoBehaviour
	{
		public float DaemonLevelPanelWidth = 436f;
		public float OtherLevelPanelWidth = 265f;

		[SerializeField] public TextMeshProUGUI CharaName;
		[SerializeField] public Image NamePlateImage;
		[SerializeField] public Image LevelPlateImage;
		[SerializeField] public Image DivisionImage;
		[SerializeField] public TextMeshProUGUI LevelText;
		[SerializeField] public GameObject MatenObject;
		[SerializeField] public List<Image> MatenImages;
		[SerializeField] public Sprite MatenOnSprite;
		[SerializeField] public Sprite MatenOffSprite;
		[SerializeField] public Sprite FriendPlateSprite;
		[SerializeField] public Sprite EnemyPlateSprite;
		[SerializeField] public Sprite OtherPlateSprite;

		private string name_;
		private dmCharaWindow.CharaType charatype_;
		private dmElementData.ElementType elemtype_;
		private dmElementData.DivisionType div_;
		private int level_;
		private int maxlevel_;
		private int maten_;
		/// <summary>
		/// Cleared by Setup so that new values are applied on the next Update.
		/// </summary>
		private bool initialize_ = false;


		public void Setup(string name, dmCharaWindow.CharaType charatype, dmElementData.ElementType elemtype, dmElementData.DivisionType division, int level, int maxlevel, int maten)
		{
			name_ = name;
			elemtype_ = elemtype;
			charatype_ = charatype;
			div_ = division;
			level_ = level;
			maxlevel_ = maxlevel;
			maten_ = maten;
			initialize_ = false;
		}

		/// <summary>
		/// Any value outside the three groups also falls back to the Other plate.
		/// </summary>
		private Sprite GetCharaSprite(dmCharaWindow.CharaType charatype)
		{
			switch (charatype) {
			case dmCharaWindow.CharaType.Friend:
				return FriendPlateSprite;
			case dmCharaWindow.CharaType.Enemy:
				return EnemyPlateSprite;
			case dmCharaWindow.CharaType.Other:
                return OtherPlateSprite;
			}
			return OtherPlateSprite;
		}

		void Update()
		{
			if(!initialize_ && name_ != null) {
				Initialize();
			}
		}

		private void Initialize()
		{
			CharaName.text = name_;
			NamePlateImage.sprite = GetCharaSprite(charatype_);
			LevelPlateImage.sprite = GetCharaSprite(charatype_);
			if (div_ != dmElementData.DivisionType.Inherit) {
				DivisionImage.sprite = dmDivisionData.GetIconSprite(div_);
				DivisionImage.gameObject.SetActive(true);
			}
			else {
				DivisionImage.gameObject.SetActive(false);
			}
			if(level_ > 0 || maten_ > 0) {
				LevelPlateImage.gameObject.SetActive(true);
				// For example, level 12 with max 50 reads "12/50", and with max 0 it reads "12".
				LevelText.text = (maxlevel_ <= 0) ? level_.ToString() : level_.ToString() + "/" + maxlevel_.ToString();
				// Daemonなら魔天表示
				if (elemtype_ == dmElementData.ElementType.Daemon) {
					// Fills at most five pips, and fewer if the list is shorter; the first maten_
					// pips are lit, so maten 2 gives two on and three off.
					for(int i = 0; i <= 4; i++) {
						if(i >= MatenImages.Count) {
							break;
						}
						if(i < maten_) {
							MatenImages[i].sprite = MatenOnSprite;
						}
						else {
							MatenImages[i].sprite = MatenOffSprite;
						}
					}
					MatenObject.SetActive(true);
					// Daemon plates are widened to make room for the pips.
					LevelPlateImage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, DaemonLevelPanelWidth);
				}
				else {
					MatenObject.SetActive(false);
					LevelPlateImage.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, OtherLevelPanelWidth);
				}
			}
			else {
				LevelPlateImage.gameObject.SetActive(false);
			}
			initialize_ = true;
		}
	}
}
