/*
 * Shows the player's pending presents as a scrolling list and claims them one at a time or all at
 * once. Start fills the currency totals, disables the buttons, shows a connecting overlay and
 * requests the present list. Initialize runs only when that call returns Ok: it builds one row per
 * present, keyed by id, and stores the slot capacities. Both claim paths check capacity using the
 * owned-card counts and expand_, then run PresentObtainDialogRoutine. That routine calls the
 * obtain API, refreshes the totals, waits for the result dialog and removes the claimed rows. The
 * interactable property blocks every input while a request or dialog is open.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace Menu
{
    public class dmPresentDialog : MonoBehaviour
    {
        public TextMeshProUGUI DaemonText;
        public TextMeshProUGUI MonsterText;
        public TextMeshProUGUI GimmickText;

        public TextMeshProUGUI FriendPointText;

        public TextMeshProUGUI PresentCountText;
        public ScrollRect PresentScrollRect;
        public RectTransform PresentContents;
        public dmPresentDialogItem PresentItemPrefab;

        public TextMeshProUGUI StoneNumberText;
        public TextMeshProUGUI MasoNumberText;

        public dmPresentObtainDialog ObtainDialogPrefab;

        public dmPresentHistoryDialog HistoryDialogPrefab;

        public dmCardLimitOverDialog CardLimitOverDialogPrefab;

        public Button AllGetButton;
        public Button HistoryButton;
        public Button CloseButton;

        public GameObject ConnectingPrefab;

        /// <summary>
        /// Maps a present id to its row. It gives the remaining count shown and reported on close,
        /// and it is how claimed rows are found for removal.
        /// </summary>
        private Dictionary<string, dmPresentDialogItem> items_ = new Dictionary<string, dmPresentDialogItem>();
        /// <summary>
        /// Per-type card capacities, set at the end of Initialize. isLimitOver and
        /// GetAllPresentList read it, and they can only be reached once interactable is true, which
        /// also happens in Initialize.
        /// </summary>
        private dmPlayerExpandData expand_;

        /// <summary>
        /// Owned character counts per type, recomputed by CalcNumber. Circle characters are counted
        /// as monsters.
        /// </summary>
        private int daemonNumber = 0;
        private int monsterNumber = 0;
        private int gimmickNumber = 0;

        /// <summary>
        /// Backing field for interactable. It stays false until the list has loaded.
        /// </summary>
        private bool interactive_ = false;

        /// <summary>
        /// Invoked after every obtain call, before the totals on this dialog are refreshed.
        /// </summary>
        private Action onobtain_;
        /// <summary>
        /// Receives the number of rows still unclaimed when the dialog closes.
        /// </summary>
        private Action<int> onclose_;

        private GameObject connectingParts_;

        public void SetOnObtain(Action call)
        {
            onobtain_ = call;
        }
        
        public void SetOnClose(Action<int> call)
        {
            onclose_ = call;
        }

        void Start()
        {
            StoneNumberText.text = dmPlayer.Instance.point.stone.ToString();
            MasoNumberText.text = dmPlayer.Instance.point.maso.ToString("#,0");
            FriendPointText.text = dmPlayer.Instance.point.friend.ToString("#,0");

            DaemonText.text = string.Empty;
            MonsterText.text = string.Empty;
            GimmickText.text = string.Empty;
            PresentCountText.text = string.Empty;

            PresentItemPrefab.gameObject.SetActive(false);

            AllGetButton.onClick.AddListener(OnClickAllGet);
            HistoryButton.onClick.AddListener(OnClickHistory);
            CloseButton.onClick.AddListener(OnClickClose);

            // All three buttons stay disabled until Initialize. On a non-Ok list status the
            // callback returns early, so the overlay and the disabled buttons remain.
            AllGetButton.interactable = false;
            HistoryButton.interactable = false;
            CloseButton.interactable = false;

            // The overlay is parented to the scene object named "Canvas" and is destroyed once the
            // list has been built.
            connectingParts_ = Instantiate(ConnectingPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
            connectingParts_.SetActive(true);

            Api.CallApi.Call(this, new Api.Present.List(), (api, status) =>
            {
                if (status != Api.Status.Ok)
                {
                    return;
                }
                Initialize(api);
            });
        }

        void Update()
        {
        }

        void Initialize(Api.Present.List api)
        {
            CalcNumber();

            AllGetButton.interactable = true;
            HistoryButton.interactable = true;
            CloseButton.interactable = true;

            // Shown as owned/capacity. For example, 45 owned daemons with a capacity of 50 gives
            // "45/50".
            DaemonText.text = "" + daemonNumber.ToString() + "/" + api.expand.daemon.ToString();
            MonsterText.text = "" + monsterNumber.ToString() + "/" + api.expand.monster.ToString();
            GimmickText.text = "" + gimmickNumber.ToString() + "/" + api.expand.gimmick.ToString();
            PresentCountText.text = "" + api.presents.Count.ToString();

            foreach (var present in api.presents)
            {
                var item = Instantiate<dmPresentDialogItem>(PresentItemPrefab, PresentContents);
                item.Setup(present, OnClickItem);
                // Dictionary.Add throws if two presents share an id.
                items_.Add(present.id, item);
            }

            if (connectingParts_ != null)
            {
                Destroy(connectingParts_);
                connectingParts_ = null;
            }

            expand_ = api.expand;
            // Runs last, so the setter enables the three buttons and every Button child of
            // PresentContents in one step.
            interactable = true;
        }

        void OnClickItem(dmPresentDialogItem item)
        {
            if (!this.interactable)
            {
                return;
            }

            // Only the current counts are checked, not this present's rewards. At exactly capacity
            // (50/50) the claim proceeds, and only 51/50 opens the limit-over dialog.
            if (isLimitOver())
            {
                GameObject canvas = GameObject.Find("Canvas");
                dmCardLimitOverDialog limorver = Instantiate(CardLimitOverDialogPrefab, canvas.GetComponent<RectTransform>());
                limorver.Setup(expand_);
                return;
            }

            if (item.data.limit != null)
            {
                // An expired row is removed locally, without any server call, and a message dialog
                // is shown instead of claiming.
                if (item.data.limit.Value < DateTime.Now)
                {
                    items_.Remove(item.data.id);
                    Destroy(item.gameObject);

                    dmConfirmDialog.Create("受け取り期限が過ぎています。", "閉じる", false, true);
                    return;
                }
            }

            var id = new List<string>();
            id.Add(item.data.id);
            // A single-id list lets single and bulk claims share the same routine.
            StartCoroutine(PresentObtainDialogRoutine(id));
        }
        
        IEnumerator PresentObtainDialogRoutine(List<string> id)
        {
            // Input stays blocked for the whole routine and is only re-enabled at its end.
            interactable = false;

            connectingParts_ = Instantiate(ConnectingPrefab, GameObject.Find("Canvas").GetComponent<RectTransform>());
            connectingParts_.SetActive(true);

            var api = new Api.Present.Obtain(id);
            yield return Api.CallApi.Call(api);

            if (onobtain_ != null)
            {
                onobtain_();
            }

            StoneNumberText.text = dmPlayer.Instance.point.stone.ToString();
            MasoNumberText.text = dmPlayer.Instance.point.maso.ToString("#,0");
            FriendPointText.text = dmPlayer.Instance.point.friend.ToString("#,0");

            // Claimed cards change dmPlayer's characters, so the counts are rebuilt. The
            // capacities still come from expand_ as stored by Initialize.
            CalcNumber();
            DaemonText.text = "" + daemonNumber.ToString() + "/" + expand_.daemon.ToString();
            MonsterText.text = "" + monsterNumber.ToString() + "/" + expand_.monster.ToString();
            GimmickText.text = "" + gimmickNumber.ToString() + "/" + expand_.gimmick.ToString();

            // Loaded before the result dialog appears, because that dialog's Start plays
            // dmSe.Achievement.clip.
            yield return dmSe.Achievement.Load();

            if (connectingParts_ != null)
            {
                Destroy(connectingParts_);
                connectingParts_ = null;
            }

            GameObject canvas = GameObject.Find("Canvas");
            var dialog = Instantiate(ObtainDialogPrefab, canvas.GetComponent<RectTransform>());
            dialog.Setup(api);
            
            // Polls once per frame until the player presses the result dialog's close button,
            // which sets done.
            while (!dialog.done)
            {
                yield return null;
            }

            dialog.Close();

            // Removes rows by the ids the server reports in api.obtains. Reported ids with no row
            // are ignored.
            foreach (var o in api.obtains)
            {
                dmPresentDialogItem item;
                if (items_.TryGetValue(o, out item))
                {
                    Destroy(item.gameObject);
                    items_.Remove(o);
                }
            }

            PresentCountText.text = items_.Count.ToString();

            // A short pause before input is re-enabled.
            yield return new WaitForSeconds(0.2f);

            interactable = true;
        }

        void CalcNumber()
        {
            daemonNumber = 0;
            monsterNumber = 0;
            gimmickNumber = 0;

            // Counts every entry in the player's characters. Types other than Daemon, Circle,
            // Monster and Gimmick are not counted.
            foreach (var obj in dmPlayer.Instance.characters)
            {
                switch (obj.Value.elem.type)
                {
                    case dmElementData.ElementType.Daemon:
                        daemonNumber ++;
                        break;
                    case dmElementData.ElementType.Circle:
                    case dmElementData.ElementType.Monster:
                            monsterNumber ++;
                        break;
                    case dmElementData.ElementType.Gimmick:
                        gimmickNumber ++;
                        break;
                }
            }
        }

        void OnClickAllGet()
        {
            if (!interactable)
            {
                return;
            }

            // Checks run in order: input gate, empty list, capacity, and only then is the
            // claimable subset computed.
            if (items_.Count == 0)
            {
                dmConfirmDialog.Create("受け取れるプレゼントがありません", "閉じる", false, true);
                return;
            }

            if (isLimitOver())
            {
                GameObject canvas = GameObject.Find("Canvas");
                dmCardLimitOverDialog limorver = Instantiate(CardLimitOverDialogPrefab, canvas.GetComponent<RectTransform>());
                limorver.Setup(expand_);
                return;
            }
            StartCoroutine(PresentObtainDialogRoutine(GetAllPresentList()));

        }

        void OnClickHistory()
        {
            GameObject canvas = GameObject.Find("Canvas");
            Instantiate(HistoryDialogPrefab, canvas.GetComponent<RectTransform>());
        }

        void OnClickClose()
        {
            // The count is reported before the close animation starts. The object is destroyed 0.5
            // s later so the animation can play.
            if (onclose_ != null)
            {
                onclose_(items_.Count);
            }

            this.interactable = false;
            GetComponent<Animator>().SetTrigger("window_close");
            Destroy(this.gameObject, 0.5f);
        }

        private bool interactable {
            get { return interactive_; }
            set { this.SetInteractive(value); }
        }

        private void SetInteractive(bool value)
        {
            // Only direct children are visited, and children without a Button are skipped.
            for (int i = 0; i < PresentContents.childCount; i ++)
            {
                var button = PresentContents.GetChild(i).GetComponent<Button>();
                if (button != null)
                {
                    button.interactable = value;
                }
            }
            AllGetButton.interactable = value;
            HistoryButton.interactable = value;
            CloseButton.interactable = value;
            
            interactive_ = value;
        }

        /// <summary>
        /// Uses a strict greater-than, so a type exactly at capacity is not over the limit.
        /// </summary>
        private bool isLimitOver()
        {
            if(daemonNumber > expand_.daemon)
            {
                return true;
            }
            if (monsterNumber > expand_.monster)
            {
                return true;
            }
            if (gimmickNumber > expand_.gimmick)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Greedily picks presents whose character rewards fit in the free slots. dic starts with
        /// the free slots per type (capacity minus owned). For each row, dicwork tracks what would
        /// remain after it, each Chara reward costing one slot whatever its number, and the row is
        /// accepted only if no type would go below zero. Then dic takes dicwork's values. Example:
        /// monster capacity 50 with 48 owned gives 2 free; a present with three monster charas
        /// reaches -1 and is skipped, while a later one with two is taken and leaves 0.
        /// </summary>
        private List<string> GetAllPresentList()
        {
            var dic = new Dictionary<dmElementData.ElementType, int>();
            dic[dmElementData.ElementType.Daemon] = expand_.daemon - daemonNumber;
            dic[dmElementData.ElementType.Monster] = expand_.monster - monsterNumber;
            dic[dmElementData.ElementType.Gimmick] = expand_.gimmick - gimmickNumber;

            DateTime now = DateTime.Now;

            var rtn = new List<string>();

            // Walks from the last child to the first, so rows lower in the list claim free slots
            // before rows above them.
            for (int i = PresentContents.childCount - 1; i >= 0; --i)
            {
                var item = PresentContents.GetChild(i).GetComponent<dmPresentDialogItem>();
                // Rows whose Setup has not run yet have no data and are skipped.
                if (item.data == null )
                {
                    continue;
                }

                //有効期限切れ
                if (item.data.limit != null)
                {
                    if (item.data.limit.Value < now)
                    {
                        continue;
                    }    
                }

                if (item.data.rewards == null)
                {
                    continue;
                }

                var dicwork = new Dictionary<dmElementData.ElementType, int>();

                foreach (var damon in item.data.rewards)
                {
                    if (damon.genre == dmRewardData.Genre.Chara)
                    {
                        var element = dmElementDataSet.Get().Find(damon.no);
                        // Circle is mapped to Monster to match how CalcNumber counts.
                        var type = element.type == dmElementData.ElementType.Circle ? dmElementData.ElementType.Monster : element.type;
                        if (dicwork.ContainsKey(type))
                        {
                            dicwork[type] = dicwork[type] - 1;
                        }
                        else
                        {
                            // Circle is charged against the Monster slots. Any other type missing
                            // from dic makes this indexer throw, because only Daemon, Monster and
                            // Gimmick are seeded.
                            dicwork.Add(type, dic[type] - 1);
                        }
                    }
                }

                bool bInLimit = true;
                foreach (var work in dicwork)
                {
                    if (work.Value < 0)
                    {
                        bInLimit = false;
                    }
                }
                if (bInLimit)
                {
                    foreach(var work in dicwork)
                    {
                        dic[work.Key] = work.Value;
                    }
                    // Non-Chara rewards never affect the slot check, so a present with no
                    // character rewards is always taken if it has not expired.
                    rtn.Add(item.data.id);
                }
                

            }
            return rtn;
        }
    }
}
