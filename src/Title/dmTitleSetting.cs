namespace Title
{
	public class dmTitleSetting : dmSceneController.ISceneSetting
	{
		//! タイトルに戻った理由 (Success: 通常起動, Fatal 等: エラーからの復帰)
		public Api.Status status;

		//! シーン名
		public string sceneName { get { return "00100_title"; } }

		//! 状態を指定して初期化
		public dmTitleSetting( Api.Status status )
		{
			this.status = status;
		}
	}
}
