/*
 * Scene setting whose sceneName always returns the fixed "01000_mainmenu" scene identifier.
 */
namespace Menu
{
    public class dmMainMenuSetting : dmSceneController.ISceneSetting
    {
        public bool isFromTitle = false;

        public string sceneName
        {
            get { return "01000_mainmenu"; }
        }
    }
}
