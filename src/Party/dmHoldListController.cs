/*
 * Shows a tabbed list of held items. The daemon, monster and gimmick tabs set a limitter on the
 * shared dmCharaListView, rebuild it, and show the character scroll view with filter and sort. The
 * master skill tab shows the skill scroll view and hides filter and sort. The list views call the
 * two start hooks, which install setup callbacks. Back loads the organization top scene.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Party
{
	public class dmHoldListController : MonoBehaviour
	{
		public ScrollRect CharaScrollRect;
		public ScrollRect SkillScrollRect;
		public GameObject SortObject;
		public GameObject FilterObject;
		public Button DaemonButton;
		public Button MonsterButton;
		public Button GimmickButton;
		public Button MasterSkillButton;
		public Button BackButton;

		private dmCharaListView CharaListView;
		private dmSkillListView SkillListView;

		private void Start()
		{
			// Both list views must sit on this same GameObject, or GetComponent returns null and
			// the tab handlers fail.
			this.CharaListView = this.GetComponent<dmCharaListView>();
			this.SkillListView = this.GetComponent<dmSkillListView>();
			this.DaemonButton.onClick.AddListener(this.OnClickDaemonTab);
			this.MonsterButton.onClick.AddListener(this.OnClickMonsterTab);
			this.GimmickButton.onClick.AddListener(this.OnClickGimmickTab);
			this.MasterSkillButton.onClick.AddListener(this.OnClickMasterSkillTab);
		}

		public void OnCharaListViewStart(dmCharaListView listview)
		{
			listview.setupcall = new dmCharaListView.dmItemSetupCall(this.OnCharaSetup);
			// Switches off the list view's saving keyed by limitter.
			listview.useSavePathWithLimitter = false;
		}

		/// <summary>
		/// Left empty, so items stay as the list view builds them.
		/// </summary>
		public void OnCharaSetup(dmCharaListItem item)
		{
		}

		public void OnMasterSkillViewStart(dmSkillListView listview)
		{
			listview.OnSetup = new dmSkillListView.SetupCall(this.OnMasterSkillSetup);
		}

		public void OnMasterSkillSetup(dmMasterSkillData skill, ref dmSkillListView.SortPosition sortposition, out string notice, out string grayout, ref bool interactive)
		{
			sortposition = dmSkillListView.SortPosition.Normal;
			notice = null;
			grayout = null;
			// Every master skill is listed at its normal sort position, with no notice and no
			// grayout, and cannot be selected.
			interactive = false;
		}

		public void OnClickDaemonTab()
		{
			this.CharaListView.limitter = dmCharaListFilter.Limitter.DaemonOnly;
			// Initialize(true) must follow the limitter change so the list rebuilds with the new
			// limitter.
			this.CharaListView.Initialize(true);
			this.SwitchChara();
		}

		public void OnClickMonsterTab()
		{
			this.CharaListView.limitter = dmCharaListFilter.Limitter.MonsterOnly;
			this.CharaListView.Initialize(true);
			this.SwitchChara();
		}

		public void OnClickGimmickTab()
		{
			this.CharaListView.limitter = dmCharaListFilter.Limitter.GimmickOnly;
			this.CharaListView.Initialize(true);
			this.SwitchChara();
		}

		public void OnClickMasterSkillTab()
		{
			this.SwitchSkill();
		}

		public void OnClickBack()
		{
			dmSceneController.Instance.LoadScene(new dmOrganizationTopSetting(), null);
		}

		private void SwitchChara()
		{
			// Filter and sort apply only to the character list; SwitchSkill hides them.
			this.FilterObject.SetActive(true);
			this.SortObject.SetActive(true);
			this.SkillScrollRect.gameObject.SetActive(false);
			this.CharaScrollRect.gameObject.SetActive(true);
		}

		private void SwitchSkill()
		{
			this.FilterObject.SetActive(false);
			this.SortObject.SetActive(false);
			this.SkillScrollRect.gameObject.SetActive(true);
			this.CharaScrollRect.gameObject.SetActive(false);
		}
	}
}
