/*
 * Shows one material panel. Setup stores an item number and the rarity sprite list. The first
 * Update with a positive number then sets the frame, background, owned count and icon. Every exit
 * of Initialize sets initialize_, so it runs once and a failure is not retried.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class dmSpecialItemlizeMaterial : MonoBehaviour
{
    public Image ItemImage;
    public Image FrameImage;
    public Image BgImage;
    public TextMeshProUGUI CountText;

    int no;
    List<dmSpecialItemlizeController.MaterialResources> resources;

    /// <summary>
    /// Handle of the running icon load, stopped before a new one starts.
    /// </summary>
    Coroutine loadroutine_;
    bool initialize_;

    public void Setup(int no, List<dmSpecialItemlizeController.MaterialResources> resources)
    {
        this.no = no;
        this.resources = resources;
    }

    void Update()
    {
        // A panel that never got Setup, or got a number of 0 or less, stays blank.
        if (!initialize_ && no > 0)
        {
            Initialize();
        }
    }

    void Initialize()
    {
        var spec = dmItemDataSet.Get().Find(no);
        if (spec == null)
        {
            Debug.LogError("ITEM DATA NOT FOUND:" + no );
            initialize_ = true;
            return;
        }

        if (resources.Count == 0)
        {
            Debug.LogError("RARITY RESOURCE EMPTY" + no);
            initialize_ = true;
            return;
        }

        int rarity = spec.rarity;
        // Sprites are read at rarity - 1; a rarity past the end of the list falls back to the
        // first entry, e.g. rarity 5 with three entries uses index 0.
        if (rarity - 1 >= resources.Count)
        {
            Debug.LogError("RARITY RESOURCE LIST NOT ENOUGH:" + spec.rarity);
            rarity = 1; // Show Tekito
        }

        // Number
        var number = 0;
        dmItemSet itemset = null;
        // Items the player doesn't hold show a count of 0.
        if (dmPlayer.Instance.items.TryGetValue(no, out itemset))
        {
            number = itemset.number;
        }

        if (loadroutine_ != null)
        {
            StopCoroutine(loadroutine_);
            loadroutine_ = null;
        }

        FrameImage.sprite = resources[rarity - 1].FrameSprite;
        BgImage.sprite = resources[rarity - 1].BgSprite;
        CountText.text = number.ToString();
        loadroutine_ = StartCoroutine(LoadIcon(spec));

        initialize_ = true;
    }

    IEnumerator LoadIcon(dmItemData spec)
    {
        yield return dmBundleManager.Get().LoadImage(
            "itemicon/",
            spec.bundle,
            spec.icon,
            ItemImage,
            null);
    }
}
