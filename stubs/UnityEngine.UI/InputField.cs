// Stand-in for Unity's UnityEngine.UI.InputField (uGUI). See README.md.
// There is no keyboard here: the text set from code is kept.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [SerializeField] string m_Text = string.Empty;

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }
    }
}
