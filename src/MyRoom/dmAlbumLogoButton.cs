/*
 * Album entry that shows a title and an icon loaded from the questicon/ path; the image stays
 * hidden until the load callback turns it on. Tab nodes have no data, so they use the icon of the
 * tab's first child, which requires at least one child.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MyRoom {

    public class dmAlbumLogoButton : dmAlbumButton {

        public TextMeshProUGUI TitleText;
        
        public Image LogoImage;

        protected override IEnumerator Initialize()
        {
            TitleText.text = data.title;
            LogoImage.gameObject.SetActive(false);

            yield return base.Initialize();

            string path = null;
            if (data.data != null) {
                path = data.data.icon;
            }
            else {
                path = data.tab.childData[0].icon;
            }

            var res = dmResourcePath.Parse(path, "questicon/");
            yield return res.LoadImage(LogoImage, r => LogoImage.gameObject.SetActive(true));
        }
    }
}
