namespace MyRoom
{
	/// <summary>
	/// 魔王姫ミッション.
	/// </summary>
	public class dmMissionSetting : dmSceneController.ISceneSetting, JsonTool.IJsonConvetable
	{
        /// <summary>
        /// タブ.
        /// </summary>
		public enum Tab
		{
			Weekly,
			Normal,
			Event,
		}

		/// <summary>
		/// 選択状態のタブ.
		/// </summary>
		public Tab tab;

		/// <summary>
		/// フィルタ.
		/// </summary>
		public dmMissionController.Filter filter;

        /// <summary>
        /// 呼び出したシーン名.
        /// </summary>
        public string sceneName{
			get {
				return "08200_mission_list";
			}
		}
        
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="tab">選択状態のタブ.</param>
		public dmMissionSetting(Tab tab)
		{
			// Only the filter is taken from the saved settings; the tab passed in always wins over
			// the saved tab.
			var def = LoadDefault();
			this.tab = tab;
			this.filter = def.filter;
		}
        
		/// <summary>
		/// コンストラクタ.
		/// </summary>
		private dmMissionSetting()
		{
		}

		/// <summary>
		/// 設定の保存先のパス.
		/// </summary>
		private static string setting_path {
			get {
				return "/mission.ps";
			}
		}

		/// <summary>
		/// デフォルト設定情報を取得.
		/// </summary>
		/// <returns>デフォルト設定情報.</returns>
		public static dmMissionSetting LoadDefault()
		{
			var setting = new dmMissionSetting();
			// If loading fails, tab and filter are reset to Weekly and All, so a missing or broken
			// file still gives a usable setting.
			if (!dmCrypt.LoadFromFile(setting_path, setting)) {
				setting.tab = Tab.Weekly;
				setting.filter = dmMissionController.Filter.All;
			}
			return setting;
		}

		/// <summary>
		/// JSONにエンコードされた情報をパース.
		/// </summary>
		/// <param name="json">パース対象.</param>
		/// <returns>パース結果.</returns>
		public bool Parse(JSONObject json)
		{
			// Both fields must be present and parse, or the whole parse returns false and
			// LoadDefault falls back to defaults.
			if (!json.IsObject) {
				return false;
			}
			if (!json.HasField("tab")) {
				return false;
			}
			if (!json.HasField("filter")) {
				return false;
			}
			// Tab may already be set when the filter parse fails, which is why LoadDefault resets
			// both fields on failure.
			if (!JsonTool.TryParse(json["tab"], ref tab)) {
				return false;
			}
			if (!JsonTool.TryParse(json["filter"], ref filter)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// JSONにエンコードする情報を記述.
		/// </summary>
		/// <param name="writer">書き込みに使用するWriter.</param>
		public void Write(JsonTool.Writer writer)
		{
			// The keys here must match the ones Parse reads, or saved settings will never load.
			writer.BeginObject();
			writer.Write("tab", tab);
			writer.Write("filter", filter);
			writer.EndObject();
		}
	}
}
