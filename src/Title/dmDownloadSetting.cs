/*
 * Carries the chosen download range as the setting for the fixed scene 00300_download.
 */
namespace Title
{
	public class dmDownloadSetting : dmSceneController.ISceneSetting
	{
		//! ダウンロード範囲
		public enum Genre
		{
			Compact,
			Scene,
			Full,
		}

		//! 種類
		public Genre genre;

		//! シーン名
		public string sceneName { get { return "00300_download"; } }

		//! 各種設定で初期化
		public dmDownloadSetting( Genre genre )
		{
			this.genre = genre;
		}
	}
}
