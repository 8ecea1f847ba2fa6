// Stand-in for Unity's UnityEngine.UI.Selectable, Button, Toggle and ToggleGroup (uGUI). See README.md.
// Pointer events reach these when code (or a test) calls the handlers; a disabled or non-interactable
// control ignores them, as in Unity.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        /// <summary>
        /// Unity also has SpriteSwap and Animation; no transition changes anything visible in this
        /// stub.
        /// </summary>
        public enum Transition { None, ColorTint }

        [SerializeField] bool m_Interactable = true;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        // The graphic that shows the state (the image of a button).
        [SerializeField] Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public Transition transition
        {
            get { return m_Transition; }
            set { m_Transition = value; }
        }

        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { m_TargetGraphic = value; }
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        /// <summary>
        /// Unity also treats a control as off when an enclosing CanvasGroup is not interactable;
        /// this stub checks only the control's own flag.
        /// </summary>
        internal bool IsActiveAndInteractable()
        {
            return IsActive() && m_Interactable;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        void Press()
        {
            if (!IsActiveAndInteractable()) return;
            m_OnClick.Invoke();
        }

        /// <summary>
        /// A null event counts as a left click here; Unity reads eventData.button without a null
        /// check.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        // As in Unity: in a group that may not be all off, the toggle that is on stays on until another
        // is turned on; turning one on turns the others of its group off; onValueChanged is raised only
        // when the value changes.
        internal void Set(bool value, bool sendCallback, bool fromGroup = false)
        {
            if (m_IsOn == value) return;
            // Unity also requires the group itself to be active and enabled before the group rules
            // apply.
            bool inGroup = !fromGroup && m_Group != null && isActiveAndEnabled;
            if (inGroup && !value && !m_Group.allowSwitchOff) return;
            m_IsOn = value;
            if (inGroup && value) m_Group.NotifyToggleOn(this, sendCallback);
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Group != null)
            {
                m_Group.RegisterToggle(this);
                if (m_IsOn) m_Group.NotifyToggleOn(this);
            }
        }

        protected override void OnDisable()
        {
            if (m_Group != null) m_Group.UnregisterToggle(this);
            base.OnDisable();
        }

        void InternalToggle()
        {
            if (!IsActiveAndInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        [SerializeField] bool m_AllowSwitchOff;
        readonly List<Toggle> m_Toggles = new List<Toggle>();

        internal bool allowSwitchOff
        {
            get { return m_AllowSwitchOff; }
        }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle);
        }

        public void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var t in m_Toggles.ToArray())
            {
                if (t != toggle) t.Set(false, sendCallback, true);
            }
        }

        public bool AnyTogglesOn()
        {
            return m_Toggles.Find(t => t.isOn) != null;
        }
    }
}
