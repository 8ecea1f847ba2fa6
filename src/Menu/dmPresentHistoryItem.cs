/*
 * Fills one history row with the date as year/month/day and the received items one per line, then
 * activates the row.
 */
using UnityEngine;
using TMPro;

namespace Menu
{
    public class dmPresentHistoryItem : MonoBehaviour
    {
        public TextMeshProUGUI DateText;
        public TextMeshProUGUI RewardText;

        public void Setup(Api.Present.History.RecieveData data)
        {
            DateText.text = data.date.ToString("yyyy/MM/dd");
            RewardText.text = data.receivesToString("\n");
            this.gameObject.SetActive(true);
        }
    }
}
