/*
 * Names the scene loaded for the hold list.
 */
namespace Party
{
	public class dmHoldListSetting : dmSceneController.ISceneSetting
	{
		public string sceneName
		{
			get
			{
				return "4800_hold_list";
			}
		}
	}
}
