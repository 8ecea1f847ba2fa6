/*
 * On Start, instantiates the assigned prefab under this object and, when the result carries a
 * Script_SpriteStudio_Root, registers this object as that root's control object and lends it this
 * object's draw manager.
 */
using UnityEngine;


using Library_SpriteStudio.Miscellaneousness;

[ExecuteInEditMode]
[System.Serializable]
public class Script_SpriteStudio_ControlPrefab : MonoBehaviour
{
	// 表示担当オブジェクト
	public Script_SpriteStudio_ManagerDraw InstanceManagerDraw;

	public Object PrefabUnderControl;

	void Start()
	{
		if (null != PrefabUnderControl)
		{
			// プレハブからアニメーションの再生を制御するクラスのインスタンスを作成
			GameObject InstanceGameObjectControl = Asset.PrefabInstantiateChild(gameObject, (GameObject)PrefabUnderControl, null, false);
			if (null != InstanceGameObjectControl)
			{
				Script_SpriteStudio_Root InstanceRoot = InstanceGameObjectControl.GetComponent<Script_SpriteStudio_Root>();
				if (null != InstanceRoot)
				{
					InstanceRoot.InstanceGameObjectControl = gameObject;
					// A draw manager already set on the prefab's root takes precedence over this
					// object's.
					if (null == InstanceRoot.InstanceManagerDraw)
					{
						InstanceRoot.InstanceManagerDraw = InstanceManagerDraw;
					}
				}
			}
		}
	}
}
