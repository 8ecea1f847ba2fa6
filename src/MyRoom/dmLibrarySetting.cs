/*
 * Scene setting that makes the scene controller load the library scene.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MyRoom
{
    public class dmLibrarySetting : dmSceneController.ISceneSetting
    {
        public string sceneName { get { return "08000_Syoko"; } }
    }
}
