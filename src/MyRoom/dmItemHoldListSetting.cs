/*
 * Scene setting that makes the scene controller load the item hold list scene.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Party;
using Api;

namespace MyRoom
{
	public class dmItemHoldListSetting : dmSceneController.ISceneSetting
	{
	    public string sceneName { get{ return "08400_item_hold_list"; } }
	}
}
