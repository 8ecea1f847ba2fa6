/*
 * Scene setting that makes the scene controller load the encyclopedia scene.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MyRoom
{
    public class dmEncyclopediaSetting : dmSceneController.ISceneSetting
    {
        public string sceneName { get { return "08100_encyclopedia"; } }
    }
}
