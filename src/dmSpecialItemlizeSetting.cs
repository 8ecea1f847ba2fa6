/*
 * Scene setting for the special itemlize scene; the controller reads its event id, model and
 * optional return scene in Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class dmSpecialItemlizeSetting : dmSceneController.ISceneSetting
{
    public string specialId;
    public string specialModel;
    public dmSceneController.ISceneSetting previousScene;

    /// <summary>
    /// Leaves previousScene null, so the controller uses the scene controller's previous setting
    /// instead.
    /// </summary>
    public dmSpecialItemlizeSetting(string specialId, string specialModel)
    {
        this.specialId = specialId;
        this.specialModel = specialModel;
    }

    public dmSpecialItemlizeSetting(string specialId, string specialModel, dmSceneController.ISceneSetting previousScene)
    {
        this.specialId = specialId;
        this.specialModel = specialModel;
        this.previousScene = previousScene;
    }

    public string sceneName
    {
        get
        {
            return "04900_special_itemlize";
        }
    }
}
