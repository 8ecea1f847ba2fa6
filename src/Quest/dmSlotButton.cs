/*
 * Converts the button's layout size to screen pixels once in Start, then forwards each pointer
 * press position and the derived threshold to dmQuest.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Quest
{
    public class dmSlotButton : MonoBehaviour, IPointerDownHandler
    {
        private Vector2 size = Vector2.zero;
        private float minflicklimit;

        private void Start()
        {
            RectTransform rect = this.GetComponent<RectTransform>();
            float width = rect.rect.width;
            float height = rect.rect.height;

            // Scales from a 1920×1080 layout to the actual screen; for example, a 192×108 rect on
            // a 1280×720 screen becomes 128×72.
            size.x = (width / 1920f) * Screen.width;
            size.y = (height / 1080f) * Screen.height;

            // Squared length of half that size: (64, 36) gives 4096 + 1296 = 5392, a value in the
            // units of a squared distance.
            minflicklimit = (size / 2f).sqrMagnitude;

            dmDebug.Log("mywidth :" + width.ToString() + " => " + size.x.ToString());
            dmDebug.Log("myheight:" + height.ToString() + " => " + size.y.ToString());
            dmDebug.Log("screenwidth:" + Screen.width.ToString());
            dmDebug.Log("screenheight:" + Screen.height.ToString());
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            dmQuest.Instance.OnDownSlotButton(eventData.position, minflicklimit);
        }
    }
}
