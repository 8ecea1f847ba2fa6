/*
 * Scene setting that passes the selected character to the maten screen.
 */
using UnityEngine;

public class dmMatenCharaSetting : dmSceneController.ISceneSetting
{
    public dmCharacter baseChara;

    public string sceneName
    {
        get { return "04410_MatenChara_selelct"; }
    }
}
