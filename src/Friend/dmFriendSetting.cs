/*
 * Gives the scene controller the name of the friend list scene.
 */
using UnityEngine;

namespace Friend
{
    public class dmFriendSetting : dmSceneController.ISceneSetting
    {
        public string sceneName { get { return "07000_FriendList"; } }
    }
}
