/*
 * Drives the favorite-character screen on top of the dmCharaListView on the same object. Awake
 * hooks the list events and the confirm dialog buttons. A commit with exactly one selection stores
 * it in selectedChara_ and shows the dialog with the current and new names. While the dialog is
 * open the list is locked. Apply sends a player update with the chosen character number and
 * returns to the previous scene on success. Cancel plays the close animation and unlocks the list.
 * Any other commit or back just returns to the previous scene.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Party;
using Api;
using My = Api.My;

namespace MyRoom
{
    /// <summary>
    /// {@link MyRoom.dmFavoriteChoiceController} データ保存処理など
    /// </summary>
    [RequireComponent(typeof(dmCharaListView))]
    public class dmFavoriteChoiceController : MonoBehaviour
    {
        /// <summary>
        /// Inspector-wired parts of the confirm dialog: the before and after name texts and the two
        /// buttons.
        /// </summary>
        [Serializable]
        public struct ConfirmDialog
        {
            public GameObject Dialog;
            public TMPro.TextMeshProUGUI BeforeText;
            public TMPro.TextMeshProUGUI AfterText;
            public Button ApplyButton;
            public Button CancelButton;
        }

        public ConfirmDialog confirmDialog;
        public GameObject connectingParts;

        /// <summary>
        /// キャラクタ一覧
        /// </summary>
        private dmCharaListView listview_;

        /// <summary>
        /// A null value stands for the default character: it is shown as アンリ and sent as character
        /// number 0.
        /// </summary>
        private dmCharacter selectedChara_ = null;

        private dmCharaListView listview { get { return listview_; } }

        private void Awake()
        {
            listview_ = GetComponent<dmCharaListView>();
            listview.OnStart.AddListener(OnListViewStart);
            listview.OnUpdateItem.AddListener(OnListViewUpdateItem);
            listview.OnResultCommit.AddListener(OnListViewCommit);
            listview.OnResultBack.AddListener(OnListViewBack);

            confirmDialog.ApplyButton.onClick.AddListener(OnClickConfirmApply);
            confirmDialog.CancelButton.onClick.AddListener(OnClickConfirmCancel);
        }

        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// Installs the per-item callback and adds one preset entry to the list besides the
        /// characters.
        /// </summary>
        private void OnListViewStart(dmCharaListView listview)
        {
            listview.setupcall = ListviewItemSetup;
            listview.AddPresetItem(new AnriListItemProperty());
        }

        private void OnListViewUpdateItem(dmCharaListView listview, dmCharaListItem item)
        {
        }

        private void OnListViewCommit(dmCharaListResult result)
        {
            // Cancel, no selection, or any count other than one leaves without saving; for
            // example, two selected entries go straight back.
            if (result.cancel || result.select == null || result.select.Count != 1)
            {
                dmSceneController.Instance.LoadPreviousScene();
            }
            else
            {
                selectedChara_ = result.select[0];
                confirmDialog.BeforeText.text = GetBeforeFavoriteCharaName();
                confirmDialog.AfterText.text = GetSelectFavoriteCharaName();
                confirmDialog.Dialog.SetActive(true);
                // The list stays locked until CloseConfirmDialogRoutine re-enables it. The Apply
                // path leaves the scene instead.
                listview.interactive = false;
            }
        }

        /// <summary>
        /// A favorite of 0, or a number not found among the player's characters, both give アンリ.
        /// </summary>
        private string GetBeforeFavoriteCharaName()
        {
            if (dmPlayer.Instance.favorite != 0)
            {
                dmCharacter chara = null;
                if (dmPlayer.Instance.characters.TryGetValue(dmPlayer.Instance.favorite, out chara))
                {
                    return chara.name;
                }
            }
            return "アンリ";
        }

        private string GetSelectFavoriteCharaName()
        {
            return selectedChara_ != null ? selectedChara_.name : "アンリ";
        }

        private void OnListViewBack(dmCharaListResult result)
        {
            dmSceneController.Instance.LoadPreviousScene();
        }

        private void OnClickConfirmApply()
        {
            // Both buttons are disabled before the request, so a second press cannot send it
            // again.
            confirmDialog.ApplyButton.interactable = false;
            confirmDialog.CancelButton.interactable = false;
            connectingParts.SetActive(true);
            // Only the favorite changes. Name, gender and daemonForFriend are resent with their
            // current values, and a null selection is sent as 0.
            CallApi.Call(this, new My.PlayerUpdate(dmPlayer.Instance.name, dmPlayer.Instance.gender , selectedChara_ == null ? 0 : selectedChara_.characterNo, dmPlayer.Instance.daemonForFriend), OnApiFinish);
        }

        private void OnApiFinish(My.PlayerUpdate api, Api.Status status)
        {
            // Only an Ok status hides the connecting indicator and leaves the scene.
            if (status != Api.Status.Ok)
            {
                return;
            }
            connectingParts.SetActive(false);
            dmSceneController.Instance.LoadPreviousScene();
        }

        private void OnClickConfirmCancel()
        {
            StartCoroutine(CloseConfirmDialogRoutine());
        }

        /// <summary>
        /// Waits 0.6 s for the window_close animation before hiding the dialog, then re-enables
        /// both buttons and the list.
        /// </summary>
        private IEnumerator CloseConfirmDialogRoutine()
        {
            confirmDialog.ApplyButton.interactable = false;
            confirmDialog.CancelButton.interactable = false;
            confirmDialog.Dialog.GetComponent<Animator>().SetTrigger("window_close");
            yield return new WaitForSeconds(0.6f);
            confirmDialog.Dialog.SetActive(false);
            confirmDialog.ApplyButton.interactable = true;
            confirmDialog.CancelButton.interactable = true;
            listview.interactive = true;
        }

        /// <summary>
        /// Marks the current favorite with "選択中". An entry with no character gets the mark when the
        /// favorite is 0.
        /// </summary>
        public void ListviewItemSetup(dmCharaListItem item)
        {
            long favorite = dmPlayer.Instance.favorite;
            if (item.chara != null)
            {
                if (item.chara.characterNo == favorite)
                {
                    item.SetNotice("選択中");
                }
            }
            else if (favorite == 0)
            {
                item.SetNotice("選択中");
            }
        }
    }
}
