/*
 * Shows the player's owned items as a sorted grid, reusing dmEncyclopediaListItem with item
 * counts. Start hooks the back and sort buttons, then creates a Normal entry for each owned item
 * found in the item master. Next it loads the sort setting from a JSON file named after the
 * current scene. The key is always forced to Default, so only the saved order is kept. The order
 * button flips the order, saves it, and sorts again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Party;

/// <summary>
/// 所持アイテム一覧画面のコントローラー
/// </summary>
namespace MyRoom
{
	public class dmItemHoldListController : MonoBehaviour
	{
        public ScrollRect ScrollView;
        public RectTransform Contents;
        public dmEncyclopediaListItem ItemPrefab;
        public List<Button> SortButtons;
        public TextMeshProUGUI SortKeyText;
        public Button SortOrder;
        public Sprite SortAsc;
        public Sprite SortDesc;
        public Button BackButton;

        private Image SortOrderImage;

        private Party.dmCharaListSort sort = new Party.dmCharaListSort();
        private List<dmEncyclopediaListItem> items = new List<dmEncyclopediaListItem>();

        void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            BackButton.onClick.AddListener(OnClickBack);
            SortOrder.onClick.AddListener(OnClickSortOrder);
            SortOrderImage = SortOrder.GetComponent<Image>();
            foreach(var button in SortButtons) button.onClick.AddListener(OnClickSortKey);

            // Owned entries whose number is missing from the item master are skipped.
            foreach(dmItemSet itemSet in dmPlayer.Instance.items.Values)
            {
                dmItemData data = dmItemDataSet.Get().Find(itemSet.no);
                if (data == null) continue;

                var item = GameObject.Instantiate(ItemPrefab, Contents);
                item.Setup(data, itemSet.number, dmEncyclopediaListItem.Status.Normal);
                items.Add(item);
            }

            // If loading fails, the setting falls back to Default and Desc.
            if (!JsonTool.LoadFromFile(sort_setting_path, sort))
            {
                sort.key = dmCharaListSort.Key.Default;
                sort.order = dmCharaListSort.Order.Desc;
            }
            // The key is overwritten even after a successful load, so a saved key never takes
            // effect.
            sort.key = dmCharaListSort.Key.Default;
            Sort();
        }

        public void OnClickSortKey()
        {
        }

        public void OnClickSortOrder()
        {
            // Flips between Asc and Desc. The result is saved before sorting, so it is used the
            // next time the scene opens.
            sort.order = (sort.order == dmCharaListSort.Order.Asc ? dmCharaListSort.Order.Desc : dmCharaListSort.Order.Asc);
            JsonTool.WriteToFile(sort_setting_path, sort);
            Sort();
        }

        public void OnClickBack()
        {
            // Back always returns to the library scene.
            dmSceneController.Instance.LoadScene(new dmLibrarySetting());
        }

        public void Sort()
        {
            items.Sort(sort);
            for (int i = 0; i < items.Count; ++i)
            {
                var item = items[i];
                // 階層が異なっていると、ヒエラルキー階層で左にあるものが手前に描画されてしまう
                item.transform.SetSiblingIndex(i);
            }
            // The label is fixed to ID order, matching the forced Default key.
            SortKeyText.text = "ID順";
            // Asc shows the SortDesc sprite, and Desc shows SortAsc.
            SortOrderImage.sprite = sort.order == dmCharaListSort.Order.Asc ? SortDesc : SortAsc;
        }

        /// <summary>
        /// Built from the scene controller's sceneName; for a scene named 08400_item_hold_list it
        /// is "/encyclopedia/08400_item_hold_list.json".
        /// </summary>
        private string sort_setting_path { get { return "/encyclopedia/"+dmSceneController.Instance.sceneName+".json"; } }
	}
}
