using UnityEngine;

namespace Ready
{
    public partial class dmQuestChoiceController
    {
        /// <summary>
        /// Scrolls the quest list back (to the left) by one view width, stopping at the start.
        /// </summary>
        private void OnClickLeftArrow()
        {
            ScrollQuestList(1f);
        }

        /// <summary>
        /// Scrolls the quest list on (to the right) by one view width, stopping at the end.
        /// </summary>
        private void OnClickRightArrow()
        {
            ScrollQuestList(-1f);
        }

        // direction 1 moves the content right (earlier buttons), -1 moves it left (later buttons).
        private void ScrollQuestList(float direction)
        {
            RectTransform view = QuestScrollView.viewport != null ? QuestScrollView.viewport : QuestScrollView.GetComponent<RectTransform>();
            float page = view.rect.width;
            // The content can move left until its right edge meets the view's right edge.
            float minX = -Mathf.Max(0f, QuestContents.rect.width - page);

            QuestScrollView.StopMovement();
            Vector2 p = QuestContents.anchoredPosition;
            p.x = Mathf.Clamp(p.x + direction * page, minX, 0f);
            QuestContents.anchoredPosition = p;
        }
    }
}
