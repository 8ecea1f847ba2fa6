/*
 * Drives the alchemy screen. On start it wires the corelize, sell and back buttons, fetches the
 * alchemy list from the server, builds one button per entry and shows the player's mana stone
 * counts. Clicking an entry opens a dialog whose commit sends the alchemy request behind a loading
 * indicator and then shows a result dialog; that dialog's callback refreshes the button's counter
 * and the mana stone counts. Left and right arrows are used only when there are at least three
 * entries, and they follow the scroll position. previous_scene is passed on to the next scene's
 * setting so those screens can return to where the player came from.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Atelier
{
    /// <summary>
    /// 錬金の管理クラス
    /// </summary>
    public class dmAlchemyController : MonoBehaviour
    {
        /// <summary>
        /// 錬金時のダイアログのプレハブ
        /// </summary>
        [SerializeField]
        private dmItemlizeDialog ItemlizeDialogPrefab;
        /// <summary>
        /// 錬金終了後のダイアログのプレハブ
        /// </summary>
        [SerializeField]
        private dmItemlizeResultDialog ItemlizeResultDialogPrefab;
        /// <summary>
        /// マナストーン個数
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI[] ManaStoneTexts;
        /// <summary>
        /// 錬金アイテム群のスクロールビュー
        /// </summary>
        [SerializeField]
        private ScrollRect ItemlizeScrollRect;
        /// <summary>
        /// 錬金アイテム群のコンテンツ
        /// </summary>
        [SerializeField]
        private RectTransform ItemlizeContents;
        /// <summary>
        /// 錬金アイテムのプレハブ
        /// </summary>
        [SerializeField]
        private dmItemlizeButton ItemlizeButtonPrefab;
        /// <summary>
        /// 左矢印
        /// </summary>
        [SerializeField]
        private GameObject LeftArrow;
        /// <summary>
        /// 右矢印
        /// </summary>
        [SerializeField]
        private GameObject RightArrow;
        /// <summary>
        /// 究極合成へのボタン
        /// </summary>
        [SerializeField]
        private Button CorelizeButton;
        /// <summary>
        /// 売却へのボタン
        /// </summary>
        [SerializeField]
        private Button SellButton;
        /// <summary>
        /// 戻るボタン
        /// </summary>
        [SerializeField]
        private Button BackButton;
        /// <summary>
        /// 通信中を示すローディング
        /// </summary>
        [SerializeField]
        private dmLoadingParts Loading;
        /// <summary>
        /// アイテム枠リソース
        /// </summary>
        [SerializeField]
        private dmItemFrameResource frameResource;
        /// <summary>
        /// 矢印ナビゲーションフラグ
        /// </summary>
        private bool useArrowNavi = false;
        /// <summary>
        /// Scene to return to; it is passed on to the corelize and sell settings and loaded
        /// directly by the back button.
        /// </summary>
        private dmSceneController.ISceneSetting previous_scene;

        void Start()
        {
            CorelizeButton.onClick.AddListener(OnClickCorelize);
            SellButton.onClick.AddListener(OnClickSell);
            BackButton.onClick.AddListener(OnClickBack);

            // Both arrows start hidden; the scroll listener shows them once the view scrolls and
            // navigation is enabled.
            LeftArrow.SetActive(false);
            RightArrow.SetActive(false);

            StartCoroutine(StartRoutine());

            // The previous scene comes from the alchemy setting when this scene was loaded with
            // one, and otherwise from the scene controller's own record.
            var tmp = dmSceneController.Instance.sceneSettting as dmAlchemySetting;
            if (tmp != null) previous_scene = tmp.previous_scene;
            if (previous_scene == null) previous_scene = dmSceneController.Instance.PreviousSceneSetting();
        }

        System.Collections.IEnumerator StartRoutine()
        {
            // Initialize runs only when the list request succeeds; on failure no buttons are
            // created and the scroll listener is never added, so the arrows stay hidden.
            yield return Api.CallApi.Call<Api.Alchemy.Itemlist>(new Api.Alchemy.Itemlist(),
                (api, status) =>
                {
                    if (status == Api.Status.Succeeded) Initialize(api);
                });

            // The tutorial check runs after the request finishes, whether or not it succeeded.
            var tutorial = GetComponent<Tutorial.dmTutoriwlWindowForceDisplay>();
            if (tutorial != null) tutorial.Check();
        }

        void Initialize(Api.Alchemy.Itemlist itemlist)
        {
            InitializeManaStone();

            // 錬金アイテムボタン
            foreach (var itemlizeData in itemlist.itemlizeList)
            {
                var newObj = GameObject.Instantiate(ItemlizeButtonPrefab, ItemlizeContents);
                newObj.Setup(itemlizeData, OnClick, this.frameResource);
            }

            // ナビゲーション矢印を使うかどうか
            useArrowNavi = ItemlizeContents.childCount >= 3;

            // The listener receives the scroll rect's normalized position, where x runs from 0 at
            // the left end to 1 at the right. Example: x = 0 shows only the right arrow, x = 0.5
            // shows both, and x = 0.97 shows only the left arrow; the right arrow already hides
            // from 0.95, slightly before the exact end.
            ItemlizeScrollRect.onValueChanged.AddListener(OnChangeItemlizeScrollView);
        }

        void InitializeManaStone()
        {
            var player = dmPlayer.Instance;

            // マナストーン表示
            for (int i = 1; i <= ManaStoneTexts.Length; i++)
            {
                dmItemSet item = null;
                if (player.items.TryGetValue(dmItemDataSet.MANA_STONE[i], out item))
                {
                    ManaStoneTexts[i - 1].text = item.number.ToString();
                }
                else
                {
                    ManaStoneTexts[i - 1].text = "0";
                }
            }
        }

        /// <summary>
        /// 錬金アイテム一覧の左右矢印ボタンの有無
        /// </summary>
        /// <param name="vec"></param>
        public void OnChangeItemlizeScrollView(Vector2 vec)
        {
            // 矢印を使う場合
            if (useArrowNavi)
            {
                // いまの左端案設定
                if (vec.x > 0.0f && !LeftArrow.activeSelf) LeftArrow.SetActive(true);
                else if (vec.x <= 0.0f && LeftArrow.activeSelf) LeftArrow.SetActive(false);

                // いまの右端案設定
                if (vec.x < 0.95f && !RightArrow.activeSelf) RightArrow.SetActive(true);
                else if (vec.x >= 0.95f && RightArrow.activeSelf) RightArrow.SetActive(false);
            }
        }

        void OnClickCorelize()
        {
            dmSceneController.Instance.LoadScene(new dmCorelizeSetting(previous_scene));
        }
        void OnClickSell()
        {
            dmSceneController.Instance.LoadScene(new dmSellSetting(previous_scene));
        }
        void OnClickBack()
        {
            dmSceneController.Instance.LoadScene(previous_scene);
        }

        /// <summary>
        /// 錬金のダイアログ表示
        /// </summary>
        /// <param name="button"></param>
        /// <param name="data"></param>
        void OnClick(dmItemlizeButton button, dmItemlizeData data)
        {
            // The dialog is parented to the object named "Canvas" found in the scene, so such an
            // object must exist when an entry is clicked.
            var newObj = GameObject.Instantiate(ItemlizeDialogPrefab,
                GameObject.Find("Canvas").GetComponent<RectTransform>());
            newObj.Setup(dmItemlizeDialog.ItemlizeType.Normal, button, data, OnItemlizeCommit, OnItemlizeCancel);
        }
        /// <summary>
        /// ダイアログのコミットボタン
        /// </summary>
        /// <param name="button"></param>
        /// <param name="data"></param>
        void OnItemlizeCommit(dmItemlizeButton button, dmItemlizeData data, int number)
        {
            // Loading is closed in the reply handler, on success and on failure.
            Loading.Open();
            // This call is tied to this component and answered through the callback, unlike the
            // list request in StartRoutine, which is yielded from a coroutine.
            Api.CallApi.Call<Api.Alchemy.Itemlize>(this, new Api.Alchemy.Itemlize(data, number),
                 (api, status) =>
                 {
                     if (status != Api.Status.Succeeded) { this.Loading.Close(); return; }

                     var newObj = GameObject.Instantiate(ItemlizeResultDialogPrefab,
                         GameObject.Find("Canvas").GetComponent<RectTransform>());
                     // The counter and mana stone refresh is handed to the result dialog as a
                     // callback rather than run here, so the screen updates when the dialog
                     // invokes it; UpdateCounter receives the quantity that was requested.
                     newObj.Setup(data.product, number, () =>
                     {
                         button.UpdateCounter(number);
                         this.InitializeManaStone();
                     });
                     this.Loading.Close();
                 });
        }

        void OnItemlizeCancel()
        {

        }
    }
}
