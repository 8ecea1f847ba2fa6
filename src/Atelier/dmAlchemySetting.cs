/*
 * Scene setting for the alchemy scene, optionally carrying the scene to return to.
 */
namespace Atelier
{
    public class dmAlchemySetting : dmSceneController.ISceneSetting
    {
        public dmAlchemySetting()
        {
        }

        public dmAlchemySetting(dmSceneController.ISceneSetting previous_scene)
        {
            this.previous_scene = previous_scene;
        }

        public string sceneName
        {
            get
            {
                // Scene loaded for this setting.
                return "04700_alchemy";
            }
        }

        /// <summary>
        /// Stays null with the parameterless constructor; dmAlchemyController then falls back to
        /// the scene controller's previous scene.
        /// </summary>
        public dmSceneController.ISceneSetting previous_scene;
    }
}
