// Stand-in for TextMeshPro's TMPro.TMP_InputField and TMP_InputValidator. See README.md.
// There is no keyboard here: text set from code is kept and raises onValueChanged. The validators
// that are set (inputValidator, onValidateInput) check typed characters only, so they are kept but
// not applied to text set from code, as in TMP.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_InputValidator : ScriptableObject
    {
        public abstract char Validate(ref string text, ref int pos, char ch);
    }

    public class TMP_InputField : Selectable
    {
        public enum CharacterValidation { None, CustomValidator = 8 }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = string.Empty;
        [SerializeField] CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] TMP_InputValidator m_InputValidator;
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; } }
        public TMP_InputValidator inputValidator { get { return m_InputValidator; } set { m_InputValidator = value; } }
        public OnValidateInput onValidateInput { get; set; }

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                m_OnValueChanged.Invoke(value);
            }
        }
    }
}
