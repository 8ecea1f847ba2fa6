/*
 * Start plays a sound, shows a connecting overlay and calls the history API. The callback only
 * sets local flags. After a minimum wait, Start polls those flags each frame. On success
 * Initialize adds one row per record and resets the scroll position. On failure only the overlay
 * is removed and Close is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Menu
{
    /// <summary>
    /// Shows the claim history. Closing stays disabled until the history call finishes.
    /// </summary>
    public class dmPresentHistoryDialog : MonoBehaviour
    {
        public ScrollRect ScrollRect;
        public RectTransform Contents;
        public dmPresentHistoryItem ItemPrefab;
        
        public Button CloseButton;

        public GameObject ConnectingPrefab;

        private GameObject connectingParts_;

        IEnumerator Start()
        {
            dmSe.Instance.PlayView();

            // The template is hidden. Each clone is activated by dmPresentHistoryItem.Setup.
            ItemPrefab.gameObject.SetActive(false);

            CloseButton.interactable = false;

            connectingParts_ = Instantiate(ConnectingPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
            connectingParts_.SetActive(true);

            var api = new Api.Present.History();
            var done = false;
            var ok = false;
            // done is set on any status; ok records whether the call succeeded.
            Api.CallApi.Call(this, api, (Api.Present.History a,Api.Status status) => {
                if (status == Api.Status.Ok)
                {
                    ok = true;
                }
                done = true;
            });

            // The overlay stays visible for at least 0.3 s even if the call returns sooner.
            yield return new WaitForSeconds(0.3f);

            while (!done)
            {
                yield return null;
            }

            if (ok)
            {
                Initialize(api);
            }
            else
            {
                if (connectingParts_ != null)
                {
                    Destroy(connectingParts_);
                    connectingParts_ = null;
                }
                CloseButton.interactable = true;
            }
        }

        void Initialize(Api.Present.History api)
        {
            if (connectingParts_ != null)
            {
                Destroy(connectingParts_);
                connectingParts_ = null;
            }

            foreach(var history in api.histories)
            {
                var item = Instantiate<dmPresentHistoryItem>(ItemPrefab, Contents);
                item.Setup(history);
            }
            {
                // Sets the content's vertical offset to 0, and StopMovement cancels any remaining
                // scroll inertia.
                Vector2 pos = Contents.anchoredPosition;
                pos.y = 0;
                Contents.anchoredPosition = pos;
            }
            ScrollRect.StopMovement();
            CloseButton.interactable = true;
        }
    }
}
