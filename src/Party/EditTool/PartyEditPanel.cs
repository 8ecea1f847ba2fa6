/*
 * Top menu of the party edit tool that switches between four sub-panels. Every button first calls
 * ClosePanel, which deactivates all four sub-panels and this menu, then shows the one panel it
 * names, so at most one of them is active at a time. Close leaves everything hidden. SetToTop
 * undoes a sub-panel visit by hiding everything and re-activating only this menu.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Party.EditTool
{
    public class PartyEditPanel : MonoBehaviour
    {
        public CharaListPanel CharaListPanel;
        public CharaAddPanel CharaAddPanel;
        public CharaDelPanel CharaDelPanel;
        public CharaLevelPanel CharaLevelPanel;

        public Button ListButton;
        public Button AddButton;
        public Button DelButton;
        public Button LevelButton;
        public Button CloseButton;

        void Start()
        {
            ListButton.onClick.AddListener( OnClickList );
            AddButton.onClick.AddListener( OnClickAdd );
            DelButton.onClick.AddListener( OnClickDel );
            LevelButton.onClick.AddListener( OnClickLevel );
            CloseButton.onClick.AddListener( OnClickClose );
        }

        public void SetToTop()
        {
            ClosePanel();
            gameObject.SetActive( true );
        }

        private void OnClickList()
        {
            ClosePanel();
            CharaListPanel.gameObject.SetActive( true );
        }

        private void OnClickAdd()
        {
            ClosePanel();
            CharaAddPanel.gameObject.SetActive( true );
        }

        private void OnClickDel()
        {
            ClosePanel();
            CharaDelPanel.gameObject.SetActive( true );
        }

        private void OnClickLevel()
        {
            ClosePanel();
            CharaLevelPanel.gameObject.SetActive( true );
        }

        private void OnClickClose()
        {
            ClosePanel();
        }

        /// <summary>
        /// Also deactivates this menu itself, so the menu and a sub-panel are never shown together.
        /// </summary>
        private void ClosePanel()
        {
            CharaListPanel.gameObject.SetActive( false );
            CharaAddPanel.gameObject.SetActive( false );
            CharaDelPanel.gameObject.SetActive( false );
            CharaLevelPanel.gameObject.SetActive( false );
            this.gameObject.SetActive( false );
        }
    }
}
