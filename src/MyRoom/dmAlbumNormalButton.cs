/*
 * Album entry that shows the node's title and caption before running the base initialisation.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MyRoom {
    public class dmAlbumNormalButton : dmAlbumButton {

        public TextMeshProUGUI TitleText;

        public TextMeshProUGUI ChapterText;

        protected override IEnumerator Initialize()
        {
            TitleText.text = data.title;
            ChapterText.text = data.caption;

            yield return base.Initialize();
        }
    }

}
