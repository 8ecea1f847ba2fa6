/*
 * Names the organization top scene, which the hold list's back handler loads.
 */
using UnityEngine;

public class dmOrganizationTopSetting : dmSceneController.ISceneSetting
{
	public string sceneName
	{
		get
		{
			return "04000_organization";
		}
	}
}
