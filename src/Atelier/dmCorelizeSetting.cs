using UnityEngine;

namespace Atelier
{
	/// <summary>
	/// 製錬情報
	/// </summary>
	public class dmCorelizeSetting : dmSceneController.ISceneSetting
	{
		/// <summary>戻るシーン情報</summary>
		public dmSceneController.ISceneSetting previous_scene;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="previous_scene">戻るシーン情報</param>
		public dmCorelizeSetting(dmSceneController.ISceneSetting previous_scene)
		{
			// Kept so the scene can return to where it was opened from; may be null.
			this.previous_scene = previous_scene;
		}

		/// <summary>
		/// シーン名
		/// </summary>
		public string sceneName
		{
			// Must match the scene name used by the scene loader.
			get { return "04700_2_corelize"; }
		}
	}

}
