/*
 * Makes sibling objects act as a radio group. Clicking one turns it on and turns off every other
 * ToggleButton under the same parent, and each swaps its Image sprite to match. A selected button
 * ignores further clicks, so clicking can never leave the group empty.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 排他的に選択できるボタンを作る
/// </summary>
public class ToggleButton : MonoBehaviour
{
    public Sprite OnSprite;
    public Sprite OffSprite;
    /// <summary>
    /// 選択中ならtrue
    /// </summary>
    public bool toggle = false;
    Image image;

    void Start()
    {
        Button button = GetComponent<Button>();
        // Without a Button component, OnClick has to be called from elsewhere.
        if (button != null)
        {
            button.onClick.AddListener(OnClick);
        }
        image = GetComponent<Image>();
        UpdateButtonImage();
    }


    public void OnClick()
    {
        if (toggle)
        {
            return;
        }

        toggle = true;
        UpdateButtonImage();
        var parent = transform.parent;
        int myIndex = transform.GetSiblingIndex();
        for (int i = 0; i < parent.childCount; i++)
        {
            if (i == myIndex)
            {
                continue;
            }

            var child = parent.GetChild(i);
            ToggleButton button = child.GetComponent<ToggleButton>();
            if (button != null)
            {
                button.ToggleOff();
            }
        }
    }

    private void ToggleOff()
    {
        if (toggle)
        {
            toggle = false;
        }
        // The image is refreshed even when the button was already off.
        UpdateButtonImage();
    }

    public void UpdateButtonImage()
    {
        if (image != null)
        {
            image.sprite = toggle ? OnSprite : OffSprite;
        }
    }
}
