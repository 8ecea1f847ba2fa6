/*
 * Supplies the shop list scene name to dmSceneController.
 */
using UnityEngine;

namespace Shop
{
	public class dmShopSetting : dmSceneController.ISceneSetting
	{
		public string sceneName { get { return "05000_ShopList"; } }
	}
}
