/*
 * Runs the special-event itemlize screen. Start reads the scene setting and checks that the event
 * exists, then requests the event's itemlize list from the server. On success, Initialize builds
 * the material panels and one button per list entry, and starts loading the character, background
 * and music; that loading closes the overlay. A button opens a dialog, and a commit sends the
 * itemlize request. When its result dialog is dismissed, that button's counter is updated and the
 * material panels are rebuilt.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Atelier;
using TMPro;

public class dmSpecialItemlizeController : MonoBehaviour
{
    [System.Serializable]
    public class MaterialResources
    {
        public Sprite BgSprite;
        public Sprite FrameSprite;
    }

    [SerializeField]
    Image CharaImage;

    [SerializeField]
    Image BgImage;

    [SerializeField]
    dmItemlizeDialog ItemlizeDialogPrefab;

    [SerializeField]
    dmItemlizeResultDialog ItemlizeResultDialogPrefab;

    [SerializeField]
    RectTransform MaterialContents;

    [SerializeField]
    dmSpecialItemlizeMaterial MaterialItemPrefab;

    [SerializeField]
    ScrollRect ItemlizeScrollRect;

    [SerializeField]
    RectTransform ItemlizeContents;

    [SerializeField]
    dmItemlizeButton ItemlizeButtonPrefab;

    [SerializeField]
    GameObject LeftArrow;

    [SerializeField]
    GameObject RightArrow;

    [SerializeField]
    Button BackButton;

    [SerializeField]
    dmLoadingParts Loading;

    [SerializeField]
    dmItemFrameResource frameResource;

    [SerializeField]
    List<MaterialResources> MaterialResource;

    /// <summary>
    /// True once three or more children sit under ItemlizeContents; while false, the scroll
    /// callback leaves both arrows hidden.
    /// </summary>
    bool useArrowNavi = false;
    /// <summary>
    /// Filled from the scene setting in Start; specialId goes with each API call and specialModel
    /// selects the event data.
    /// </summary>
    string specialId;
    string specialModel;
    dmSpecialEventData eventspec;
    Api.Special.ItemList itemlist;
    dmSceneController.ISceneSetting previous_scene;

    IEnumerator Start()
    {
        dmSe.Get();
        dmBGM.Get();

        BackButton.onClick.AddListener(OnClickBack);

        // The arrows start hidden and only the scroll callback shows them.
        LeftArrow.SetActive(false);
        RightArrow.SetActive(false);

        Loading.Open();

        // The cast gives null when the scene was opened with another setting type, so specialId
        // and specialModel stay null and the check below sends the player to the main menu.
        var setting = dmSceneController.Instance.sceneSettting as dmSpecialItemlizeSetting;
        if (setting != null)
        {
            specialId = setting.specialId;
            specialModel = setting.specialModel;
            previous_scene = setting.previousScene;
        }

        // The two-argument setting constructor leaves previousScene null, so the scene
        // controller's own previous setting is used.
        if (previous_scene == null) 
        {
            previous_scene = dmSceneController.Instance.PreviousSceneSetting();
        }

        if (specialId == null || specialModel == null)
        {
            Debug.LogError("SPECIAL EVENT NOT OPEN. RETURN TO MAIN MENU");
            dmSceneController.Instance.LoadScene(new Menu.dmMainMenuSetting(), null, null);
            yield break;
        }

        // A model with no event data shows a dialog and waits frame by frame for it to close
        // before going to the main menu.
        eventspec = dmSpecialEventDataSet.Find(specialModel);
        if (eventspec == null)
        {
            Debug.LogError("SPECIAL EVENT NOT OPEN. RETURN TO MAIN MENU");
            var dialog = dmConfirmDialog.Create("イベントは開催してません", "閉じる",false,false);
            while (!dialog.closed)
            {
                yield return null;
            }
            dmSceneController.Instance.LoadScene(new Menu.dmMainMenuSetting(), null, null);
            yield break;
        }

        // Start waits for the list request; Initialize runs only on success.
        yield return Api.CallApi.Call<Api.Special.ItemList>(
            new Api.Special.ItemList(specialId),
            (api, status) =>
            {
                if (status == Api.Status.Success)
                {
                    Initialize(api);
                }
            });
    }

    void Initialize(Api.Special.ItemList itemlist)
    {
        this.itemlist = itemlist;

        InitializeMaterials();

        StartCoroutine(LoadImages());

        for (int i = 0; i < itemlist.itemlizeList.Count; i++)
        {
            var item = itemlist.itemlizeList[i];
            var button = Instantiate(ItemlizeButtonPrefab, ItemlizeContents);
            button.Setup(item, OnClick, frameResource);
        }

        // With two entries or fewer the arrows stay hidden for good.
        useArrowNavi = ItemlizeContents.childCount >= 3;

        ItemlizeScrollRect.onValueChanged.AddListener(OnChangeItemlizeScrollView);
    }

    IEnumerator LoadImages()
    {
        // Without itemlizeOption there is nothing to load, so the overlay is closed here and the
        // coroutine returns.
        if (eventspec.itemlizeOption == null)
        {
            Loading.Close();
            yield break;
        }

        var chara = new dmResourceData(
            "chara/",
            GetBundlePath(eventspec.itemlizeOption.chara),
            eventspec.itemlizeOption.chara);
        yield return chara.LoadImage(CharaImage, null);

        var bg = new dmResourceData(
            "bg/",
            GetBundlePath(eventspec.itemlizeOption.bg),
            eventspec.itemlizeOption.bg);
        yield return bg.LoadImage(BgImage, null);

        // Music is optional; a clip that fails to load leaves the current BGM playing.
        if (eventspec.itemlizeOption.bgm != null)
        {
           yield return eventspec.itemlizeOption.bgm.Load<AudioClip>((clip, r, m) =>
            {
                if (clip != null)
                {
                    dmBGM.Instance.Play(clip);
                }
            });
        }

        Loading.Close();
    }

    string GetBundlePath(string path)
    {
        // Lower-cases the name and adds the extension, e.g. "Chara01" becomes "chara01.bundle".
        return path.ToLower() + ".bundle";
    }

    void InitializeMaterials()
    {
        // Runs again after each itemlize, so old panels are removed first.
        for (var i = MaterialContents.childCount - 1; i >= 0; i--)
        {
            Destroy(MaterialContents.GetChild(i).gameObject);
        }

        // materialset keeps each material id once, so entries that share a material give one
        // panel.
        var materialset = new HashSet<int>();
        var materiallist = new List<dmItemData>();

        for (var i = 0; i < itemlist.itemlizeList.Count; i++)
        {
            var item = itemlist.itemlizeList[i];

            if (materialset.Contains(item.material))
                continue;

            var mitem = dmItemDataSet.Get().Find(item.material);
            // Unknown materials are not added to the set, so every entry that names one logs
            // again.
            if (mitem == null)
            {
                Debug.LogErrorFormat("SPitemlize {0} Itemlize {1} Material {2} is NOT FOUND", specialId, item.id, item.material);
                continue;
            }

            // mitem
            materialset.Add(item.material);
            materiallist.Add(mitem);
        }

        var matNumber = materiallist.Count;
        if (materiallist.Count > 6)
        {
            matNumber = 6;
            Debug.LogError("MATERIAL COUNT IS " + materiallist.Count + ", DISPLAY BROKEN IF MATERIAL TYPE MORE THAN 6");
        }

        // Sorts by rarity, then by item number; e.g. (rarity 2, no 5), (1, 9), (1, 3) becomes (1,
        // 3), (1, 9), (2, 5), so the six-panel cut keeps the lowest rarities.
        materiallist.Sort(delegate(dmItemData i1, dmItemData i2)
        {
            return (i1.rarity == i2.rarity)
                ? i1.no - i2.no
                : i1.rarity - i2.rarity;
        });

        for (var i = 0; i < matNumber; i++)
        {
            // Generate Matmerial Panels
            var mat = Instantiate(MaterialItemPrefab, MaterialContents);
            mat.Setup(materiallist[i].no, MaterialResource);
        }
    }

    /// <summary>
    /// vec.x is the normalized horizontal position, 0 at the left edge and 1 at the right; e.g. 0
    /// shows only the right arrow, 0.5 shows both and 0.97 shows only the left one.
    /// </summary>
    public void OnChangeItemlizeScrollView(Vector2 vec)
    {
        if (useArrowNavi)
        {
            if (vec.x > 0f)
            {
                if (!LeftArrow.activeSelf)
                {
                    LeftArrow.SetActive(true);
                }
            }
            else
            {
                if (LeftArrow.activeSelf)
                {
                    LeftArrow.SetActive(false);
                }
            }

            if (vec.x < 0.95f)
            {
                if (!RightArrow.activeSelf)
                {
                    RightArrow.SetActive(true);
                }
            }
            else
            {
                if (RightArrow.activeSelf)
                {
                    RightArrow.SetActive(false);
                }
            }
        }
    }

    void OnClickBack() {

        // Menu music comes back only when the event had its own BGM option.
        if (eventspec != null && eventspec.itemlizeOption != null && eventspec.itemlizeOption.bgm != null)
        {
            dmBGM.Instance.CrossFade(dmBGM.Menu);
        }

        dmSceneController.Instance.LoadScene(previous_scene, null, null);
    }

    void OnClick(dmItemlizeButton button, dmItemlizeData data)
    {
        // Dialogs are parented to the object named Canvas, which is looked up by name on each
        // click.
        var dialog = Instantiate(ItemlizeDialogPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
        dialog.Setup(dmItemlizeDialog.ItemlizeType.Event , button, data, OnItemlizeCommit, OnItemlizeCancel);
    }

    void OnItemlizeCommit(dmItemlizeButton button, dmItemlizeData data, int number)
    {
        Loading.Open();
        Api.CallApi.Call<Api.Special.Itemlize>(
            this,
            new Api.Special.Itemlize(specialId, data, number),
            (api, status) =>
            {
                // On failure Loading is closed and no result dialog is shown.
                if (status != Api.Status.Success)
                {
                    Loading.Close();
                    return;
                }

                var dialog = Instantiate(ItemlizeResultDialogPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
                // The panels are rebuilt only when the result dialog calls back; each new panel
                // re-reads the player's item count then.
                dialog.Setup(data.product, number, () => 
                {
                    button.UpdateCounter(number);
                    InitializeMaterials();
                });

                // The overlay closes as soon as the result dialog is created, not when it is
                // dismissed.
                Loading.Close();
            });
    }

    /// <summary>
    /// Cancelling has nothing to undo; this only fills the dialog's cancel callback.
    /// </summary>
    void OnItemlizeCancel() {
    }
}
