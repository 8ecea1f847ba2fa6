/*
 * Lets the user view and overwrite the quest's mana, maximum mana and mana recovery time through
 * three input fields, reading and writing the dmQuest.Instance singleton. Start fills the fields.
 * Commit parses each field on its own and skips any that fail to parse, then returns editTool to
 * the menu, as cancel and force-clear also do.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Quest {

	public class dmCheatQuestPanel
		: MonoBehaviour
	{
		// Public Members
		public dmEditTool	editTool;

		public InputField	mana;
		public InputField	maxMana;
		public InputField	manaRecover;

		// Overrides
		void Start()
		{
			Initialize();
		}

		// Public Methods

		public void Initialize()
		{
			mana.text = dmQuest.Instance.mana.ToString();
			maxMana.text = dmQuest.Instance.maxMana.ToString();
			manaRecover.text = dmQuest.Instance.manaRecoverTime.ToString("N3");
		}

		public void OnCommitClick()
		{
			int lv_mana = 0;
			int lv_maxmana = 0;
			float lv_manarecover = 0.0f;

			if( int.TryParse( mana.text, out lv_mana ) )
			{
				dmQuest.Instance.mana = lv_mana;
			}
			if( int.TryParse( maxMana.text, out lv_maxmana ) )
			{
				dmQuest.Instance.maxMana = lv_maxmana;
			}
			if( float.TryParse( manaRecover.text, out lv_manarecover ) )
			{
				dmQuest.Instance.manaRecoverTime = lv_manarecover;
			}
			editTool.mode = dmEditTool.Mode.Menu;
		}

		public void OnCancelClick()
		{
			editTool.mode = dmEditTool.Mode.Menu;
		}

		public void OnMaxSetClick()
		{
			// Copies only the text; nothing reaches the quest until commit.
			mana.text = maxMana.text;
		}

		public void OnForceClearClick()
		{
			dmQuest.Instance.SetForceClear();
			editTool.mode = dmEditTool.Mode.Menu;
		}
	}
}
