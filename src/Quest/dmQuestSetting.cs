/*
 * Carries everything needed to enter the quest scene: the quest and its degree, the friend, the
 * deck number, whether the scenario plays, and optional tutorial data. Values are fixed through
 * the constructor and read back through getters. sceneName supplies the scene name that the
 * ISceneSetting contract asks for.
 */
using UnityEngine;

using static dmSceneController;

namespace Quest
{
    public class dmQuestSetting : ISceneSetting
    {
        private bool playScenario_ = true;

        private dmQuestData quest_ = null;
        private dmQuestData.dmDegreeData degree_ = null;
        private Ready.dmReadyFriendData friend_ = null;

        private int deckno_;

        private Tutorial.dmQuestTutorialData tutorial_;

        /// <summary>
        /// tutorial defaults to null so that ordinary quests can omit it; no argument is checked,
        /// so null values are stored exactly as passed.
        /// </summary>
        public dmQuestSetting(dmQuestData quest, dmQuestData.dmDegreeData degree, Ready.dmReadyFriendData friend, int deckno, bool playScenario, Tutorial.dmQuestTutorialData tutorial = null)
        {
            quest_ = quest;
            degree_ = degree;
            friend_ = friend;
            deckno_ = deckno;

            playScenario_ = playScenario;

            tutorial_ = tutorial;
        }

        public string sceneName
        {
            get { return "03900_Quest"; }
        }

        public dmQuestData quest
        {
            get { return quest_; }
        }

        public dmQuestData.dmDegreeData degree
        {
            get { return degree_; }
        }

        public Ready.dmReadyFriendData friend
        {
            get { return friend_; }
        }

        public int deckno
        {
            get
            {
                return deckno_;
            }
        }

        /// <summary>
        /// The only writable property, so a holder of this setting can switch scenario playback
        /// after construction.
        /// </summary>
        public bool playScenario
        {
            get
            {
                return playScenario_;
            }

            set
            {
                playScenario_ = value;
            }
        }

        public Tutorial.dmQuestTutorialData tutorial
        {
            get
            {
                return tutorial_;
            }
        }
    }
}
