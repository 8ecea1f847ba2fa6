/*
 * Scene setting for the sell scene; it carries the scene to return to, which dmSellController
 * reads in Start and passes on when leaving.
 */
namespace Atelier
{
    /* 売却 */
    public class dmSellSetting : dmSceneController.ISceneSetting
    {
        private dmSceneController.ISceneSetting previous_scene_;

        public dmSellSetting(dmSceneController.ISceneSetting previous_scene) {
            this.previous_scene_ = previous_scene;
        }

        public string sceneName {
            get { return "04700_1_sell"; }
        }

        public dmSceneController.ISceneSetting previous_scene {
            get { return this.previous_scene_; }
        }
    }
}
