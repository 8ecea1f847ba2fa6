// Stand-in for Utage's scenario data and UI pieces: AdvImportScenarios, AdvChapterData, AdvImportBook,
// AdvUguiBacklogManager, AdvCommandSendMessageByName, AdvCharacterGrayOutController. See README.md.
using System.Collections.Generic;
using UnityEngine;

namespace Utage
{
    public class AdvImportScenarios : ScriptableObject
    {
        readonly List<AdvChapterData> chapters = new List<AdvChapterData>();

        public List<AdvChapterData> Chapters { get { return chapters; } }

        /// <summary>A chapter that is not there (null) adds nothing.</summary>
        public void AddChapter(AdvChapterData chapter)
        {
            if (chapter != null && !chapters.Contains(chapter))
            {
                chapters.Add(chapter);
            }
        }
    }

    public class AdvChapterData : ScriptableObject
    {
        public string ChapterName;
        public List<AdvImportBook> DataList = new List<AdvImportBook>();
    }

    public class AdvImportBook : ScriptableObject
    {
    }

    /// <summary>The backlog window; it is open while its object is active.</summary>
    public class AdvUguiBacklogManager : MonoBehaviour
    {
        public bool IsOpen { get { return gameObject.activeSelf; } }
    }

    /// <summary>The SendMessageByName command; IsWait holds the scenario while the receiver works.</summary>
    public class AdvCommandSendMessageByName
    {
        public bool IsWait { get; set; }
    }

    public class AdvCharacterGrayOutController : MonoBehaviour
    {
        public List<string> NoGrayoutCharacters = new List<string>();
    }
}
