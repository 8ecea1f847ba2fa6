/*
 * Drives the friend screen: three tabs show the friend list, incoming requests and a player-ID
 * search, and each friend or request action goes to the server before the on-screen lists change.
 * Start wires the buttons, loads the saved sort setting, then fetches friends and then requests,
 * building one dmFriendListItem per entry into the friends and requests lists. Those two lists
 * mirror the children of ListContents and RequestContents, so every add or remove also
 * instantiates or destroys the matching object, and Sort() re-aligns sibling order. Confirm and
 * result dialogs are spawned under the scene Canvas, and LoadingParts covers each later server
 * call until its callback runs.
 */
using Api;
using CharaDialog;
using Party;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Friend
{
    public class dmFriendController : MonoBehaviour
    {
        public Button ListTabButton;
        public Button RequestTabButton;
        public Button SearchTabButton;

        public TMPro.TextMeshProUGUI NowFriendNumberText;
        public TMPro.TextMeshProUGUI MaxFriendNumberText;
        public TMPro.TextMeshProUGUI SortKeyText;
        /// <summary>
        /// Every button in this list does the same thing: step to the next sort key.
        /// </summary>
        public List<Button> SortButton;
        public Button OrderButton;
        public Sprite OrderAscSprite;
        public Sprite OrderDescSprite;

        // List
        public GameObject ListTop;
        public RectTransform ListContents;
        public dmFriendListItem ListItemPrefab;
        public dmFriendReleaseConfirmDialog ReleaseConfirmPrefab;
        public dmFriendReleaseDoneDialog ReleaseDonePrefab;

        // Request
        public GameObject RequestTop;
        public RectTransform RequestContents;
        public dmFriendListItem RequestItemPrefab;
        /// <summary>
        /// Marker for pending requests, active while the request list is non-empty.
        /// </summary>
        public GameObject RequestIndicator;
        public dmFriendRequestApplyDoneDialog RequestApplyDonePrefab;
        public dmFriendRequestDenyConfirmDialog RequestDenyConfirmPrefab;

        // Search
        public GameObject SearchTop;
        public TMPro.TMP_InputField SearchFriendIdField;
        public TMPro.TextMeshProUGUI MyPlayerIdText;
        public Button SearchButton;
        public Button CopyButton;
        public GameObject MyPlayerIdObject;
        /// <summary>
        /// Single reusable row for the search result, hidden until a search succeeds.
        /// </summary>
        public dmFriendListItem SearchResultItem;
        public dmFriendInviteDoneDialog InviteDonePrefab;
        public GameObject CodeCopyPrefab;


        public Button BackButton;

        /// <summary>
        /// Settings file named per scene, so the sort chosen here is stored apart from other scenes
        /// that use the same sort type; Start reads it and both sort buttons write it.
        /// </summary>
        private string sort_setting_path { get { return "/charalist/sort_" + dmSceneController.Instance.sceneName + ".json"; } }
        private RectTransform canvas;
        private Image SortOrder;
        /// <summary>
        /// Friend cap for the player's level, read once in Start; request approval is refused once
        /// the friend count reaches it.
        /// </summary>
        private int maxFriend;

        /// <summary>
        /// One comparer holds the key and order and is used for both the raw API data and the item
        /// lists, so rows built or added later follow the same order.
        /// </summary>
        dmCharaListSort sort = new dmCharaListSort();
        /// <summary>
        /// Rows currently shown under ListContents, in display order after Sort(); removing an
        /// entry must also destroy its object.
        /// </summary>
        List<dmFriendListItem> friends = new List<dmFriendListItem>();
        /// <summary>
        /// Rows currently shown under RequestContents, kept in step with that parent's children in
        /// the same way.
        /// </summary>
        List<dmFriendListItem> requests = new List<dmFriendListItem>();

        /// <summary>
        /// Full-screen cover used only during the initial load in Start; later calls use
        /// LoadingParts instead.
        /// </summary>
        public GameObject Loading;
        public dmLoadingParts LoadingParts;

        private IEnumerator Start()
        {
            var playertable = dmParams.PlayerTable();
            maxFriend = playertable.level(dmPlayer.Instance.level).friend;

            // Dialogs and the copy notice are parented to this canvas, which is found by name.
            canvas = GameObject.Find("Canvas").GetComponent<RectTransform>();

            // ボタンを設定
            SortOrder = OrderButton.GetComponent<Image>();

            // 一覧タブをクリック
            ListTabButton.onClick.AddListener(OnClickListTab);
            RequestTabButton.onClick.AddListener(OnClickRequestTab);
            SearchTabButton.onClick.AddListener(OnClickSearchTab);

            // ソートキーボタンをクリック
            foreach (var b in SortButton)
            {
                b.onClick.AddListener(OnClickSortKeyButton);
            }

            // ソート順ボタンをクリック
            OrderButton.onClick.AddListener(OnClickSortOrderButton);

            // フレンドID検索をクリック
            SearchButton.onClick.AddListener(OnClickSearch);

            // コピーをクリック
            CopyButton.onClick.AddListener(OnClickCopy);

            // 戻るをクリック
            BackButton.onClick.AddListener(OnClickBack);

            // Shows 0 until the friend list arrives.
            NowFriendNumberText.text = "0";
            MaxFriendNumberText.text = maxFriend.ToString();

            // Stays up until both API calls below have returned.
            Loading.SetActive(true);

            // ソート設定
            if (!JsonTool.LoadFromFile(sort_setting_path, sort))
            {
                // 初期設定
                sort.key = dmCharaListSort.Key.Level;
                sort.order = dmCharaListSort.Order.Desc;
            }
            // Both item lists are still empty here, so this call only updates the sort key label
            // and the order icon.
            Sort();

            // フレンド一覧
            yield return CallApi.Call<Api.Friend.List>(new Api.Friend.List(),
                (api, status) =>
                {
                    SetupFriends(api.friends);
                });

            // リクエスト
            yield return CallApi.Call<Api.Friend.Requests>(new Api.Friend.Requests(),
                (api, status) =>
                {
                    SetupRequests(api.requets);
                });

            // Opens on the friend list tab once both lists are built.
            InitializeList();
            Loading.SetActive(false);
        }

        /// <summary>
        /// フレンド一覧のセットアップ
        /// </summary>
        /// <param name="friends"></param>
        private void SetupFriends(List<dmFriendData> friends)
        {
            // A null list from the server is treated as no friends.
            if (friends == null)
            {
                friends = new List<dmFriendData>();
            }
            NowFriendNumberText.text = friends.Count.ToString();

            // Sorting the data first means rows are instantiated already in display order.
            friends.Sort(sort);

            // 一覧の中身をクリア
            for (int i = ListContents.childCount - 1; i >= 0; i--)
            {
                Destroy(ListContents.GetChild(i).gameObject);
            }
            this.friends.Clear();

            // 一覧を表示
            foreach (var f in friends)
            {
                dmFriendListItem item = Instantiate(ListItemPrefab, ListContents);
                // Friend rows get only the release handler; their Ng callback is null.
                item.Setup(f, OnClickFriendRelease, null);
                this.friends.Add(item);
            }
        }

        /// <summary>
        /// リクエストのセットアップ
        /// </summary>
        /// <param name="requests"></param>
        private void SetupRequests(List<dmFriendData> requests)
        {
            if (requests == null)
            {
                requests = new List<dmFriendData>();
            }
            // Refreshed again whenever a request is approved or denied.
            RequestIndicator.SetActive(requests.Count > 0);

            requests.Sort(sort);

            // リクエストの中身をクリア
            for (int i = RequestContents.childCount - 1; i >= 0; i--)
            {
                Destroy(RequestContents.GetChild(i).gameObject);
            }
            this.requests.Clear();

            // リクエストを表示
            foreach (var r in requests)
            {
                dmFriendListItem item = Instantiate(RequestItemPrefab, RequestContents);
                // Request rows approve with Go and deny with Ng.
                item.Setup(r, OnClickRequestApply, OnClickRequestDeny);
                this.requests.Add(item);
            }
        }

        /// <summary>
        /// 一覧タブを初期化
        /// </summary>
        private void InitializeList()
        {
            // Exactly one of the three tab roots is active at a time; each Initialize method sets
            // all three.
            ListTop.SetActive(true);
            RequestTop.SetActive(false);
            SearchTop.SetActive(false);
        }

        /// <summary>
        /// リクエストタブを初期化
        /// </summary>
        private void InitializeRequest()
        {
            ListTop.SetActive(false);
            RequestTop.SetActive(true);
            SearchTop.SetActive(false);
        }

        /// <summary>
        /// 検索タブを初期化
        /// </summary>
        private void InitializeSearch()
        {
            ListTop.SetActive(false);
            RequestTop.SetActive(false);
            SearchTop.SetActive(true);

            // Each visit to the search tab resets it: own ID shown, old result hidden, input
            // cleared.
            MyPlayerIdObject.SetActive(true);
            SearchResultItem.gameObject.SetActive(false);
            SearchFriendIdField.text = string.Empty;
            MyPlayerIdText.text = dmPlayer.Instance.id;
        }

        private void Sort()
        {
            // Re-sorts each item list with the current comparer and moves every object to its list
            // index among its parent's children, so layout order follows list order; a row sorted
            // to position 2 gets sibling index 2. Then refreshes the key label and the order icon,
            // Desc showing OrderDescSprite.
            friends.Sort(sort);
            for (int i = 0; i < friends.Count; ++i)
            {
                var item = friends[i];
                item.gameObject.transform.SetSiblingIndex(i);
            }
            requests.Sort(sort);
            for (int i = 0; i < requests.Count; ++i)
            {
                var item = requests[i];
                item.gameObject.transform.SetSiblingIndex(i);
            }
            SortKeyText.text = dmCharaListSort.KeyToJapanease(sort.key);
            SortOrder.sprite = sort.order == dmCharaListSort.Order.Desc ? OrderDescSprite : OrderAscSprite;
        }


        private void OnClickListTab()
        {
            InitializeList();
        }

        private void OnClickRequestTab()
        {
            InitializeRequest();
        }

        private void OnClickSearchTab()
        {
            InitializeSearch();
        }


        /// <summary>
        /// フレンド解消を押したとき
        /// </summary>
        /// <param name="item"></param>
        private void OnClickFriendRelease(dmFriendListItem item)
        {
            // 確認ダイアログ表示
            dmFriendReleaseConfirmDialog.Create(ReleaseConfirmPrefab, canvas,
                item,
                (i) =>
                {
                    // Runs only after the user confirms; the dialog passes the same row back as i.
                    LoadingParts.Open();
                    CallApi.Call<Api.Friend.Release>(this,
                        new Api.Friend.Release(item.friend.friend_id),
                        (api, status) =>
                        {
                            // On failure the row stays and only the loading overlay closes.
                            if (status != Status.NoError)
                            {
                                LoadingParts.Close();
                                return;
                            }
                            // Looks the row up by friend_id; if none matches, nothing is removed
                            // but the done dialog still appears.
                            int index = friends.FindIndex(f => (f.friend.friend_id == item.friend.friend_id));
                            if (index >= 0)
                            {
                                friends.RemoveAt(index);
                                Destroy(i.gameObject);
                                NowFriendNumberText.text = friends.Count.ToString();
                            }
                            dmFriendReleaseDoneDialog.Create(ReleaseDonePrefab, canvas);
                            LoadingParts.Close();
                        });
                });
        }

        /// <summary>
        /// リクエスト承認を押したとき
        /// </summary>
        /// <param name="item"></param>
        private void OnClickRequestApply(dmFriendListItem item)
        {
            // フレンドが満員なら、承認は押せない
            if (friends.Count >= maxFriend)
            {
                // Checked locally before any server call: with a cap of 20 and 20 friends, 20 >=
                // 20 blocks approval.
                dmConfirmDialog.Create("フレンド上限オーバーのため承認できません。", "閉じる", false, true, canvas);
                return;
            }
            LoadingParts.Open();

            // Sends the approval with the requester's ID and name; the reply's result decides
            // whether the lists change.
            CallApi.Call<Api.Friend.Permit>(this,
                new Api.Friend.Permit(item.friend.friend_id, item.friend.friend_name, Api.Friend.Permit.Response.apply),
                (api, status) =>
                {
                    // Only an API error skips the result dialog; a non-Done result still reaches
                    // it and shows the server's message.
                    if (api.isApiError)
                    {
                        LoadingParts.Close();
                        return;
                    }
                    if (api.result == Api.Friend.Permit.Result.Done)
                    {
                        // On Done a fresh list row is built from the request's data with the
                        // release handler, the request row is destroyed, and Sort() moves the new
                        // row into place among existing friends.
                        dmFriendListItem newItem = Instantiate(ListItemPrefab, ListContents);
                        newItem.Setup(item.friend, OnClickFriendRelease, null);
                        friends.Add(newItem);

                        requests.Remove(item);
                        Destroy(item.gameObject);
                        Sort();

                        NowFriendNumberText.text = friends.Count.ToString();
                        RequestIndicator.SetActive(requests.Count > 0);
                    }
                    dmFriendRequestApplyDoneDialog.Create(RequestApplyDonePrefab, canvas, api);
                    LoadingParts.Close();
                });
        }

        /// <summary>
        /// リクエスト拒否を押したとき
        /// </summary>
        /// <param name="item"></param>
        private void OnClickRequestDeny(dmFriendListItem item)
        {
            // Nothing is sent until the user presses yes in the confirm dialog.
            dmFriendRequestDenyConfirmDialog.Create(RequestDenyConfirmPrefab, canvas,
                () =>
                {
                    LoadingParts.Open();
                    CallApi.Call<Api.Friend.Permit>(this,
                        new Api.Friend.Permit(item.friend.friend_id, item.friend.friend_name, Api.Friend.Permit.Response.deny),
                        (api, status) =>
                        {
                            if (status != Status.NoError)
                            {
                                LoadingParts.Close();
                                return;
                            }
                            // Denial removes only the request row; the friend count is rewritten
                            // with its unchanged value.
                            if (api.result == Api.Friend.Permit.Result.Done)
                            {
                                requests.Remove(item);
                                Destroy(item.gameObject);
                                Sort();

                                NowFriendNumberText.text = friends.Count.ToString();
                                RequestIndicator.SetActive(requests.Count > 0);
                            }
                            // The approval result dialog is reused; because this Permit carries
                            // the deny response, its message becomes the refusal text.
                            dmFriendRequestApplyDoneDialog.Create(RequestApplyDonePrefab, canvas, api);
                            LoadingParts.Close();
                        });
                });
        }

        /// <summary>
        /// フレンド検索を押したとき
        /// </summary>
        private void OnClickSearch()
        {
            // フレンドIDの入力がない
            if (SearchFriendIdField.text == string.Empty)
            {
                // Input is checked in order: empty, not nine characters, not a number, zero, then
                // the player's own ID; only the first failing check shows a message.
                dmConfirmDialog.Create("フレンドコードが空欄です", "閉じる", false, true, canvas);
                return;
            }
            // フレンドIDの入力が9桁の数以外
            if (SearchFriendIdField.text.Length != 9)
            {
                dmConfirmDialog.Create("フレンドコードは9桁の数値です", "閉じる", false, true, canvas);
                return;
            }
            // For example, "000000000" passes the length and parse checks but yields 0 and is
            // rejected below, while "12345678a" fails the parse.
            long lid = 0;
            if (long.TryParse(SearchFriendIdField.text, out lid) == false)
            {
                dmConfirmDialog.Create("フレンドコードは9桁の数値です", "閉じる", false, true, canvas);
                return;
            }
            // フレンドIDが0
            if (lid == 0)
            {
                dmConfirmDialog.Create("フレンドコードは9桁の数値です", "閉じる", false, true, canvas);
                return;
            }
            // フレンドIDが自分自身なら、検索できない
            if (dmPlayer.Instance.id == SearchFriendIdField.text)
            {
                // The own-ID check compares the raw text, not the parsed number.
                dmConfirmDialog.Create("自分自身を検索することはできません", "閉じる", false, true, canvas);
                return;
            }

            // 既に検索済みなら、内容をクリア
            if (SearchResultItem.gameObject.activeSelf) { SearchResultItem.gameObject.SetActive(false); }

            // The hide just above ensures an old result never shows while this new search runs.
            StartCoroutine(SearchRoutine(SearchFriendIdField.text));
        }

        /// <summary>
        /// フレンド検索
        /// </summary>
        /// <param name="friend_id"></param>
        /// <returns></returns>
        private IEnumerator SearchRoutine(string friend_id)
        {
            // The request object is kept so its flags and friend can be read after the call
            // yields.
            var api = new Api.Friend.Search(friend_id);
            LoadingParts.Open();

            yield return CallApi.Call<Api.Friend.Search>(api);

            // Not-found is checked before the general error flag so it gets its own message; on
            // isError only the loading overlay closes.
            if (api.isNotFound)
            {
                dmConfirmDialog.Create("該当フレンドコードのユーザーは見つかりませんでした", "閉じる", false, true, canvas);
                LoadingParts.Close();
                yield break;
            }
            if (api.isError)
            {
                LoadingParts.Close();
                yield break;
            }

            // 結果を表示する
            SearchResultItem.Setup(api.friend, OnClickInvite, OnClickCloseSearchResult);
            // The result reuses dmFriendListItem: its Go button invites, its Ng button closes, and
            // Setup makes it redraw with the new data. The own-ID panel is hidden while a result
            // shows.
            SearchResultItem.gameObject.SetActive(true);
            MyPlayerIdObject.SetActive(false);

            LoadingParts.Close();
        }

        /// <summary>
        /// フレンドコードのコピーを押したとき
        /// </summary>
        private void OnClickCopy()
        {
            // Copies the player's own ID and shows a copy notice under the canvas.
            UniClipboard.SetText(dmPlayer.Instance.id);
            Instantiate(CodeCopyPrefab, canvas);
        }

        /// <summary>
        /// フレンド申請を押したとき
        /// </summary>
        /// <param name="item"></param>
        private void OnClickInvite(dmFriendListItem item)
        {
            LoadingParts.Open();

            // 結果は閉じる
            SearchResultItem.gameObject.SetActive(false);

            // The result row is hidden before sending, so the invite cannot be sent again from it
            // while the call runs.
            CallApi.Call<Api.Friend.Invite>(this,
                new Api.Friend.Invite(item.friend.friend_id),
                (api, status) =>
                {
                    // These five results show the invite dialog with the result's message; any
                    // other result shows nothing, but the own-ID panel comes back either way.
                    switch (api.result)
                    {
                        case Api.Friend.Invite.Result.NotFound:
                        case Api.Friend.Invite.Result.LimitOver:
                        case Api.Friend.Invite.Result.MyLimitOver:
                        case Api.Friend.Invite.Result.AlreadyFriend:
                        case Api.Friend.Invite.Result.Done:
                            {
                                dmFriendInviteDoneDialog.Create(InviteDonePrefab, canvas, item.friend.friend_name, api);
                            }
                            break;
                        default:
                            break;
                    }
                    MyPlayerIdObject.SetActive(true);
                    LoadingParts.Close();
                });
        }

        /// <summary>
        /// 検索結果を閉じる
        /// </summary>
        /// <param name="item"></param>
        private void OnClickCloseSearchResult(dmFriendListItem item)
        {
            SearchResultItem.gameObject.SetActive(false);
            MyPlayerIdObject.SetActive(true);
        }

        private void OnClickSortKeyButton()
        {
            // 使用しないキーだった場合、飛ばす
            do
            {
                // Advances to the next key, wrapping from Max to Default, and keeps going past
                // keys that IsExceptKeyForFriend rejects; the new setting is saved before the
                // lists are re-sorted.
                sort.key++;
                if (sort.key == dmCharaListSort.Key.Max)
                {
                    sort.key = dmCharaListSort.Key.Default;
                }
            } while (dmCharaListSort.IsExceptKeyForFriend(sort.key));

            JsonTool.WriteToFile(sort_setting_path, sort);
            Sort();
        }

        private void OnClickSortOrderButton()
        {
            // Flips between Desc and Asc, saves, then re-sorts.
            sort.order = sort.order == dmCharaListSort.Order.Desc ? dmCharaListSort.Order.Asc : dmCharaListSort.Order.Desc;
            JsonTool.WriteToFile(sort_setting_path, sort);
            Sort();
        }

        private void OnClickBack()
        {
            // Returns to the scene the scene controller recorded as previous.
            dmSceneController.Instance.LoadPreviousScene();
        }
    }
}
