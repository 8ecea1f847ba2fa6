/*
 * Shows one character chosen for friend display and saves it to the player profile. Create picks
 * the character (the one passed in, or the one stored under dmPlayer.Instance.daemonForFriend),
 * records which party objects are active, and spawns the dialog under the Canvas. Start fills the
 * texts, hides those party objects and loads the card image. OK sends a PlayerUpdate with the
 * character number. Tapping the image opens a list scene limited to DaemonOnly. Close asks for
 * confirmation while an unsaved change exists, then ExecClose restores the party objects and runs
 * onclose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

namespace Party
{
	public class dmDaemonForFriendDialog : MonoBehaviour
	{
		public Image CharaImage;
		public Image DivisionImage;
		public TextMeshProUGUI NameText;
		public TextMeshProUGUI LevelText;
		public TextMeshProUGUI HpText;
		public TextMeshProUGUI AtkText;
		public TextMeshProUGUI PassiveNameText;
		public TextMeshProUGUI PassiveRubyText;
		public TextMeshProUGUI PassiveLevelText;
		public TextMeshProUGUI PassiveExplainText;
		public TextMeshProUGUI ActiveNameText;
		public TextMeshProUGUI ActiveRubyText;
		public TextMeshProUGUI ActiveLevelText;
		public TextMeshProUGUI ActiveGaugeText;
		public TextMeshProUGUI ActiveExplainText;
		public Button OkButton;

		private dmSceneController.ISceneSetting previous_scene;
		private dmCharacter chara;
		private CardType cardtype;
		private GameObject[] party_objects;
		private Dictionary<string, bool> party_enable;
		private Action onclose;
		private bool changed_;

		public bool changed
		{
			get
			{
				return this.changed_;
			}
		}

		/// <summary>
		/// A non-null chara counts as a pending change, so closing will ask for confirmation before
		/// discarding it.
		/// </summary>
		public static dmDaemonForFriendDialog Create(dmDaemonForFriendDialog prefab, dmCharacter chara, CardType cardtype, dmSceneController.ISceneSetting previous_scene, GameObject[] party_objects, Action onclose)
		{
			var changed = false;
			if (chara != null)
			{
				changed = true;
			}
			else
			{
				// When the key is absent, TryGetValue sets chara to null, and the dialog then
				// shows no character.
				dmPlayer.Instance.characters.TryGetValue(dmPlayer.Instance.daemonForFriend, out chara);
			}
			Dictionary<string, bool> enables = new Dictionary<string, bool>();
			foreach (var item in party_objects)
			{
				// Keys are object names, so two party objects with the same name make Add throw.
				enables.Add(item.name, item.activeSelf);
			}
			var canvas = GameObject.Find("Canvas");
			var dialog = Instantiate<dmDaemonForFriendDialog>(prefab, canvas.GetComponent<RectTransform>());
			dialog.chara = chara;
			dialog.cardtype = cardtype;
			dialog.previous_scene = previous_scene;
			// These fields are set right after Instantiate, before Unity calls Start, so Start
			// already sees them.
			dialog.changed_ = changed;
			dialog.party_objects = party_objects;
			dialog.party_enable = enables;
			dialog.onclose = onclose;
			return dialog;
		}

		private void Start()
		{
			this.OkButton.onClick.AddListener(this.OnClickOk);
			this.CharaImage.GetComponent<Button>().onClick.AddListener(this.OnClickChara);
			if (this.chara != null)
			{
				// OK stays disabled until LoadData has finished loading the card image.
				this.OkButton.interactable = false;
				this.DivisionImage.sprite = dmDivisionData.GetIconSprite(this.chara.elem.division);
				this.NameText.text = this.chara.name;
				this.LevelText.text = this.chara.level.ToString();
				this.HpText.text = this.chara.maxHp.ToString();
				this.AtkText.text = this.chara.atk.ToString();
				// Only the first passive skill is shown, even when the character has more than
				// one.
				if (this.chara.passiveSkillCount > 0)
				{
					var passive = this.chara.passiveSkill(0);
					this.PassiveNameText.text = passive.name;
					this.PassiveRubyText.text = passive.ruby;
					this.PassiveLevelText.text = passive.level.ToString();
					this.PassiveExplainText.text = passive.formattedExplainText;
				}
				if (this.chara.activeSkill != null)
				{
					var active = this.chara.activeSkill;
					this.ActiveNameText.text = active.name;
					this.ActiveRubyText.text = active.ruby;
					this.ActiveLevelText.text = active.level.ToString();
					this.ActiveGaugeText.text = active.maxSkillGauge.ToString();
					this.ActiveExplainText.text = active.formattedExplainText;
				}
				StartCoroutine(LoadData());
			}
			// These objects are hidden while the dialog is open; ExecClose restores each one from
			// party_enable.
			foreach (var item in this.party_objects)
			{
				item.SetActive(false);
			}
		}

		public void Close()
		{
			if (this.changed)
			{
				var canvas = GameObject.Find("Canvas");
				var dialog = dmConfirmDialog.Create("フレンド用魔人の\n設定をキャンセルし、\n変更前の状態に戻しますか？", "設定を続ける", "設定をキャンセル", false, true, canvas.GetComponent<RectTransform>());
				dialog.OnClose.AddListener((r) =>
				{
					// Only a false result closes the dialog; any other result keeps it open.
					if (r == false)
					{
						this.ExecClose();
					}
				});
			}
			else
			{
				this.ExecClose();
			}
		}

		private void ExecClose()
		{
			foreach (var item in this.party_objects)
			{
				item.SetActive(this.party_enable[item.name]);
			}
			// Destroy takes effect at the end of the frame, so onclose below still runs on a live
			// object.
			Destroy(gameObject);
			if (this.onclose != null)
			{
				this.onclose();
			}
		}

		private IEnumerator LoadData()
		{
			// loading chara image
			yield return dmBundleManager.Get().LoadAsset<Texture2D>("chara/",
				this.chara.card_bundle_path, this.chara.card_asset_path,
			(texture, r, m) =>
			{
				if (texture != null)
				{
					// The sprite uses the whole texture with its pivot at the bottom-left corner.
					var sprite = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero);
					this.CharaImage.sprite = sprite;
				}
			});

			// Reached after the load finishes, whether or not a texture came back.
			this.OkButton.interactable = true;
		}

		private void OnClickOk()
		{
			this.OkButton.interactable = false;
			// Name, gender and favorite are resent unchanged; only the character number changes,
			// or 0 when no character is set.
			Api.CallApi.Call<Api.My.PlayerUpdate>(this, new Api.My.PlayerUpdate(dmPlayer.Instance.name, dmPlayer.Instance.gender, dmPlayer.Instance.favorite, this.chara == null ? 0 : this.chara.characterNo), (api, status) =>
			{
				// The callback does not read status; clearing changed_ lets Close skip the
				// confirmation and close at once.
				this.changed_ = false;
				this.Close();
			});
		}

		private void OnClickChara()
		{
			// Arguments are positional; cardtype and previous_scene are passed on to the list
			// scene.
			var setting = new dmCharaListSetting(
				"04110_demonlist",
				dmCharaListFilter.Limitter.DaemonOnly,
				dmCharaListItem.SummaryType.Rarity,
				dmCharaListView.CharaDialogType.LongTouch,
				1,
				false,
				true,
				0,
				null,
				false,
				0,
				null,
				this.cardtype,
				this.previous_scene,
				true
			);
			dmSceneController.Instance.LoadScene(setting, null);
		}
	}
}
