// Stand-in for Unity's UnityEngine.UI.ScrollRect (uGUI). See README.md.
// The normalized position is worked out for content anchored at the top left of the view (the usual list
// layout): 0..1 over the part of the content that does not fit in the view.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        // The length of the content that lies outside the view on the axis (0 when it all fits).
        float Hidden(int axis)
        {
            if (m_Content == null || viewRect == null) return 0f;
            float c = axis == 0 ? m_Content.rect.width : m_Content.rect.height;
            float v = axis == 0 ? viewRect.rect.width : viewRect.rect.height;
            return Mathf.Max(0f, c - v);
        }

        float horizontalNormalizedPosition
        {
            get
            {
                float hidden = Hidden(0);
                if (hidden <= 0f) return 0f;
                return -m_Content.anchoredPosition.x / hidden;
            }
        }

        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = Hidden(1);
                if (hidden <= 0f) return 0f;
                return 1f - m_Content.anchoredPosition.y / hidden;
            }
            set { SetNormalizedPosition(value, 1); }
        }

        /// <summary>
        /// Unity sets the content's position directly here and skips moves of 0.01 or less; this
        /// stub goes through SetContentAnchoredPosition, so its clamping and axis switches apply.
        /// </summary>
        void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            float hidden = Hidden(axis);
            var pos = m_Content.anchoredPosition;
            if (axis == 0) pos.x = -value * hidden;
            else pos.y = (1f - value) * hidden;
            SetContentAnchoredPosition(pos);
        }

        void SetContentAnchoredPosition(Vector2 position)
        {
            if (m_Content == null) return;
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (m_MovementType == MovementType.Clamped)
            {
                position.x = Mathf.Clamp(position.x, -Hidden(0), 0f);
                position.y = Mathf.Clamp(position.y, 0f, Hidden(1));
            }
            if (position == m_Content.anchoredPosition) return;
            m_Content.anchoredPosition = position;
            // Unity raises onValueChanged in its late update after the position has changed; this
            // stub raises it at once, inside the setter.
            m_OnValueChanged.Invoke(new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition));
        }

        // Stops the inertia motion; none runs here.
        public virtual void StopMovement()
        {
        }

        /// <summary>
        /// Unity records the pointer and content positions for the drag here; this stub keeps
        /// nothing.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsActive()) return;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }
    }
}
