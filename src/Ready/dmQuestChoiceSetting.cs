/*
 * Names the quest list scene and carries the genre, quest number and degree; the quest choice
 * screen reads the genre and number to pick its first tab and group.
 */
namespace Ready
{
    //シーン定義
    public class dmQuestChoiceSetting : dmSceneController.ISceneSetting
    {
        public string sceneName
        {
            get
            {
                return "02000_storyquest_list";
            }
        }
        
        public dmQuestData.Genre genre;
        /// <summary>
        /// Zero means no quest is preselected.
        /// </summary>
        public int no;
        public int degree;

        public dmQuestChoiceSetting()
        {
        }
        public dmQuestChoiceSetting(dmQuestData.Genre genre)
        {
            this.genre = genre;
        }
        public dmQuestChoiceSetting(dmQuestData.Genre genre, int no, int degree)
        {
            this.genre = genre;
            this.no = no;
            this.degree = degree;
        }
    }
}
