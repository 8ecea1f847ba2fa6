/*
 * Carries the quest number and degree index into the friend-choice scene; sceneName names the
 * scene to load.
 */
namespace Ready
{
    using UnityEngine;

    public class dmReadyFriendSetting : dmSceneController.ISceneSetting
    {
        private int no_;
        private int degree_;

        public dmReadyFriendSetting(int no, int degree)
        {
            no_ = no;
            degree_ = degree;
        }

        public string sceneName { get { return "02100_friendchoice"; } }

        public int no { get { return no_; } }
        public int degree { get { return degree_; } }
    }
}
