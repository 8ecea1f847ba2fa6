/*
 * One reward slot in the notice dialog. Load hides the frame, background and count, then loads the
 * reward image into IconImage. Only if that load reports success are the frame and background
 * shown with rarity sprites, and the count shown as "x" plus the number for rewards that display
 * numbers.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

namespace Menu {
    public class dmPresentNoticeItem : MonoBehaviour
    {
        public Image IconImage;
        public Image FrameImage;
        public Image BgImage;
        public TextMeshProUGUI NumText;


        public IEnumerator Load(dmRewardData reward, dmItemFrameResource frameResource)
        {
            FrameImage.gameObject.SetActive(false);
            BgImage.gameObject.SetActive(false);
            // Cleared first so a failed load leaves no count showing.
            NumText.text = string.Empty;
            yield return reward.resource.LoadImage(IconImage,(bool r)=> {
                if (r)
                {
                    FrameImage.gameObject.SetActive(true);
                    BgImage.gameObject.SetActive(true);

                    FrameImage.sprite = frameResource.GetItemFrameSprite(reward.rarity);
                    BgImage.sprite = frameResource.GetItemBgSprite(reward.rarity);

                    if (reward.isDisplayNumber)
                    {
                        NumText.text = "x" + reward.number.ToString();
                    }
                }
            });
        }
    }
}
