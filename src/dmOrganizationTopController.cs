/*
 * Sets up the organization top screen. It first shows three badge counts, worked out from the
 * player's characters, items and maso. It then loads the training campaign list from an encrypted
 * local cache, or from the API when that cache is missing or expired. After that it loads a voice
 * script and waits for any forced tutorial window to close. It then creates one campaign entry per
 * campaign, and finally plays the voice before restoring the default character sprite.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class dmOrganizationTopController : MonoBehaviour
{
    public dmNumberIndicator MatenIndicator;
    public dmNumberIndicator SkillupIndicator;
    public dmNumberIndicator LimitbreakIndicator;
    public dmOrganizationTopCampaign CampaignPrefab;
    public Image CharaImage;
    public Sprite CharaSprite;

    private IEnumerator Start()
    {
        SetupMatenIndicator();
        SetupSkillupIndicator();
        SetupLimitbreakIndicator();

        // Stays true unless a cached campaign loads and has not yet expired; an expired cache is
        // swapped for a fresh object so the API fills it and it gets rewritten.
        var loadapi = true;
        var api = new Api.Training.Campaign();
        if (dmCrypt.LoadFromFile("/campaign/organization", api))
        {
            // An expireDate equal to now already counts as expired.
            if (api.expireDate <= DateTime.Now)
            {
                api = new Api.Training.Campaign();
            }
            else
            {
                loadapi = false;
            }
        }
        if (loadapi)
        {
            yield return Api.CallApi.Call(api);
            dmCrypt.WriteToFile("/campaign/organization", api);
        }

        var voicescript = dmVoiceScriptDataSet.Instance.Find("D0000_Anri_0", dmBundleManager.ANRI_TRAINING_VOICESCRIPT_SITUATION);
        if (voicescript != null)
        {
            yield return voicescript.Load();
        }

        var tutorial = GetComponent<Tutorial.dmTutoriwlWindowForceDisplay>();
        if (tutorial != null && tutorial.Check())
        {
            bool running = true;
            // The loop below yields one frame at a time until the close listener clears the flag,
            // so campaigns appear only after the tutorial closes.
            tutorial.window.onClose.AddListener(() => running = false);
            while (running)
            {
                yield return null;
            }
        }

        foreach (var i in api.campaigns)
        {
            dmOrganizationTopCampaign.Create(CampaignPrefab, i);
        }

        if (voicescript != null)
        {
            var audiosource = GetComponent<AudioSource>();
            // DrawTexture is passed as a callback that turns a texture into a sprite on
            // CharaImage.
            yield return voicescript.Play(new dmVoiceScriptData.DrawTexture(DrawTexture), audiosource);
            yield return new WaitForSeconds(1); // キャラ画像を戻す
            CharaImage.sprite = CharaSprite;
        }
    }

    private void DrawTexture(Texture2D texture)
    {
        // The sprite covers the whole texture with its pivot at the center.
        var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.one * 0.5f);
        CharaImage.sprite = sprite;
    }

    private void SetupMatenIndicator()
    {
        var items = dmPlayer.Instance.items;
        var maso = dmPlayer.Instance.point.maso;
        // Counts characters whose CanMaten passes with the current items and maso.
        var number = dmPlayer.Instance.characters.Where(x => x.Value.CanMaten(items, maso)).Select(x => x.Key).Count();
        MatenIndicator.Setup(number);
    }

    private void SetupSkillupIndicator()
    {
        var items = dmPlayer.Instance.items;
        var maso = dmPlayer.Instance.point.maso;
        // A character counts once even if both its active and passive skills can be powered up.
        var number = dmPlayer.Instance.characters.Where(x => x.Value.CanActiveSkillPowerup(items, maso) || x.Value.CanPassiveSkillPowerup(items, maso)).Select(x => x.Key).Count();
        SkillupIndicator.Setup(number);
    }

    private void SetupLimitbreakIndicator()
    {
        var items = dmPlayer.Instance.items;
        var maso = dmPlayer.Instance.point.maso;
        // A character counts only if it can limit-break and holds at least one limit-break seed
        // item.
        var number = dmPlayer.Instance.characters.Where(x => x.Value.canLimitBreak && x.Value.limitBreakSeedItem.number > 0).Select(x => x.Key).Count();
        LimitbreakIndicator.Setup(number);
    }
}
