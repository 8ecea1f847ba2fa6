/*
 * Builds and orders the encyclopedia grid under CharaContents. It makes one list item per entry,
 * either from the server's character data or from every item in the item master. Each Initialize
 * first destroys the entries made before, then sorts and scrolls back to the top. Sort uses
 * dmCharaListSort as the comparer and copies the new order into sibling order, so layout and
 * drawing follow it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MyRoom
{
    /// <summary>
    /// {@link MyRoom.dmEncyclopediaListView} 図鑑一覧画面上で使用するアイテムアイコンの管理
    /// </summary>
    public class dmEncyclopediaListView : MonoBehaviour
    {
        public ScrollRect CharaScrollView;
        public RectTransform CharaContents;
        public dmEncyclopediaListItem CharaPrefab;
        public dmLoadingParts Loading;

        private List<dmEncyclopediaListItem> items = new List<dmEncyclopediaListItem>();

        /// <summary>
        /// Resets the content position to the origin and stops the scroll inertia, so the reset is
        /// not carried off by leftover movement.
        /// </summary>
        public void MoveToTop()
        {
            CharaContents.anchoredPosition = new Vector2(0, 0);
            CharaScrollView.StopMovement();
        }

        void Start()
        {
        }

        /// <summary>
        /// Each server entry's state is mapped with ConvertState, and its dictionary number is
        /// passed through.
        /// </summary>
        public void Initialize(IEnumerable<Api.Encyclopedia.CharaData> charas, Party.dmCharaListSort sort)
        {
            Clear();

            foreach (var chara in charas)
            {
                var item = GameObject.Instantiate(CharaPrefab, CharaContents);
                item.Setup(chara.chara, ConvertState(chara.state), chara.dictionary);
                items.Add(item);
            }

            Sort(sort);
            MoveToTop();
        }

        /// <summary>
        /// The parameter items, the owned item numbers, hides the field, so the field is written as
        /// this.items.
        /// </summary>
        public void Initialize(HashSet<int> items, Party.dmCharaListSort sort)
        {
            Clear();

            // Walks the whole item master, not only owned items. Entries with dictionary 0 are
            // skipped. Owned ones are Normal and the rest are Question, so Grayout never appears
            // here.
            foreach (int no in dmItemDataSet.Get().Keys)
            {
                dmItemData data = dmItemDataSet.Get().Find(no);
                if (data.dictionary == 0) continue;

                var item = GameObject.Instantiate(CharaPrefab, CharaContents);
                item.Setup(data, items.Contains(no) ? dmEncyclopediaListItem.Status.Normal : dmEncyclopediaListItem.Status.Question);
                this.items.Add(item);
            }

            Sort(sort);
            MoveToTop();
        }

        public void Clear()
        {
            foreach (dmEncyclopediaListItem item in items)
            {
                GameObject.Destroy(item.gameObject);
            }
            items.Clear();
        }

        public void Sort(Party.dmCharaListSort sort)
        {
            // Sorts the list with the dmCharaListSort comparer before the sibling indices are
            // rewritten.
            items.Sort(sort);
            for (int i = 0; i < items.Count; ++i)
            {
                var item = items[i];
                // 階層が異なっていると、ヒエラルキー階層で左にあるものが手前に描画されてしまう
                item.transform.SetSiblingIndex(i);
            }
        }

        /// <summary>
        /// Unknown maps to Question, Hidden to Grayout and Open to Normal. Any other value falls
        /// through to Grayout.
        /// </summary>
        private static dmEncyclopediaListItem.Status ConvertState(Api.Encyclopedia.CharaData.State state)
        {
            switch (state)
            {
                case Api.Encyclopedia.CharaData.State.Unknown:
                    return dmEncyclopediaListItem.Status.Question;
                case Api.Encyclopedia.CharaData.State.Hidden:
                    return dmEncyclopediaListItem.Status.Grayout;
                case Api.Encyclopedia.CharaData.State.Open:
                    return dmEncyclopediaListItem.Status.Normal;
            }
            return dmEncyclopediaListItem.Status.Grayout;
        }
    }
}
