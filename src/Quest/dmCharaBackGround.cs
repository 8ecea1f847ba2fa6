/*
 * Fills a character background panel with the name, level, division icon, name plate and
 * background sprites, skipping any unassigned text or image field.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Quest
{
	public class dmCharaBackGround : MonoBehaviour
	{
		public TextMeshProUGUI NameText;
		public Image NameBackImage;
		public TextMeshProUGUI LevelText;
		public Image LevelBackImage;
		public Image DivisionImage;
		public Image FriendIconImage;
		public Image BackgroundImage;
		public void Setup(string name, int level, dmElementData.DivisionType division, bool is_friend, Sprite nameimage, Sprite background){
			if(this.NameText!=null){
				this.NameText.text = name;
			}
			if(this.LevelText!=null){
				// Level 12, for example, is shown as "Lv 12".
				this.LevelText.text = "Lv "+level.ToString();
			}
			if(NameBackImage!=null){
				NameBackImage.sprite = nameimage;
			}
			if(LevelBackImage!=null){
				// The level plate reuses the name plate sprite.
				LevelBackImage.sprite = nameimage;
			}
			if(DivisionImage!=null){
				DivisionImage.sprite = dmDivisionData.GetIconSprite(division);
			}
			if(BackgroundImage!=null){
				BackgroundImage.sprite = background;
			}
			// FriendIconImage has no null check, so the prefab needs it assigned.
			this.FriendIconImage.gameObject.SetActive(is_friend);
		}
	}
}
