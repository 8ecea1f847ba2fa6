/*
 * Shows one pickup banner and reports clicks. Setup stores the index, data and callback and makes
 * a sprite from the banner texture. Start hooks the banner's Button to OnClick, which returns the
 * stored index and data to the callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class dmMenuBannerItem : MonoBehaviour
{
    public Image banner;
    int index_;
    Api.MainMenu.dmPickupBannerData data_;
    Action<int, Api.MainMenu.dmPickupBannerData> call_;

    private Sprite sprite_ = null;

    public void Setup(int index, Api.MainMenu.dmPickupBannerData data, Action<int, Api.MainMenu.dmPickupBannerData> call)
    {
        var old = sprite_;

        index_ = index;
        data_ = data;
        call_ = call;
        // With no texture, the banner keeps whatever sprite it showed before.
        if (data.bannerTexture != null)
        {
            sprite_ = Sprite.Create(data.bannerTexture, new Rect(0, 0, data.bannerTexture.width, data.bannerTexture.height), Vector2.zero);
            this.banner.sprite = sprite_;
        }
        else
        {
           old = null;
        }
    }

    void Start()
    {
        var button = this.banner.GetComponent<Button>();
        button.onClick.AddListener(OnClick);
    }

    private void OnClick()
    {
        if (call_ != null)
        {
            call_(index_, data_);
        }
    }
}
