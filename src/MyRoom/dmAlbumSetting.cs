/*
 * Scene setting for the album screen; a selectQuestNo of 0, as left by the parameterless
 * constructor, opens the main tab at its root, and any other value opens the tab and level that
 * contain that quest.
 */
namespace MyRoom {

    public class dmAlbumSetting : dmSceneController.ISceneSetting {

        public int selectQuestNo;

        public dmAlbumSetting()
        {
        }

        public dmAlbumSetting(int selectQuestNo)
        {
            this.selectQuestNo = selectQuestNo;
        }

        public string sceneName {
            get { return "08170_album_list"; }
        }
    }

}
