/*
 * Scene setting that points at the summon top scene and carries an optional topNo.
 */
namespace Summon
{
	/// <summary>
	/// ロビーシーンの生成に使う設定。
	/// </summary>
	public class dmLobbySetting : dmSceneController.ISceneSetting
	{
		/// <summary>遷移先シーン。</summary>
		public string sceneName { get { return "06000_syoaku_syokan_top"; } }
		/// <summary>
		/// Stays -1 when the parameterless constructor is used.
		/// </summary>
		public int topNo = -1;
		public dmLobbySetting()
		{
		}
		public dmLobbySetting(int topNo)
		{
			this.topNo = topNo;
		}
	}
}
