/*
 * Holds fifteen on/off filter flags for a character list: three for the kind (daemon, monster,
 * gimmick), six for the element and six for rarity 1 to 6. Start resets every flag to on, loads
 * saved values from a per-scene JSON file and redraws the buttons. Each click handler changes
 * flags and then calls UpdateBtn, which also forces the kind flags that the limitter fixes. Only
 * OnClickCommit writes the file back, and the commit and cancel flags tell the caller how the
 * panel was closed. IsFiltering tests an item against the element and rarity flags, and the nested
 * FilterData reads the same file without a scene object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

namespace Party
{
	/// <summary>
	/// Implements JsonTool.IJsonConvetable through Parse and Write, so JsonTool.LoadFromFile and
	/// WriteToFile can fill and save this component directly.
	/// </summary>
	public class dmCharaListFilter : MonoBehaviour, JsonTool.IJsonConvetable
	{
		/// <summary>
		/// Restricts the kind buttons: None leaves all three free; DaemonOnly, MonsterOnly and
		/// GimmickOnly lock them with only that one kind on; CharaOnly locks gimmick off while
		/// daemon and monster stay toggleable.
		/// </summary>
		public enum Limitter
		{
			None,
			DaemonOnly,
			MonsterOnly,
			GimmickOnly,
			CharaOnly,
		}

		/// <summary>
		/// Should be set before Start runs, since UpdateBtn applies it during Start; when
		/// SetUseSavePathWithLimitter has been called it also becomes part of the file name, so
		/// each limitter value keeps its own saved filter.
		/// </summary>
		public Limitter limitter;

        /// <summary>
        /// ボタンGameObject
        /// </summary>
        public GameObject DaemonBtn;
		/// <summary>
		/// The three kind buttons may be left unassigned, because UpdateBtn null-checks each of
		/// them; when assigned they need both a Button and an Image component.
		/// </summary>
		public GameObject MonsterBtn;
		public GameObject GimmickBtn;
		/// <summary>
		/// The element and rarity buttons from here on are used in UpdateBtn without a null check,
		/// so each must be assigned and carry an Image.
		/// </summary>
		public GameObject VoidBtn;
		public GameObject FireBtn;
		public GameObject WaterBtn;
		public GameObject EarthBtn;
		public GameObject LightBtn;
		public GameObject DarkBtn;
		public GameObject Rarity1Btn;
		public GameObject Rarity2Btn;
		public GameObject Rarity3Btn;
		public GameObject Rarity4Btn;
		public GameObject Rarity5Btn;
		public GameObject Rarity6Btn;


		/// <summary>
		///　ボタンSprite
		/// </summary>
		public Sprite BtnOnImage;
		public Sprite BtnOffImage;
		/// <summary>
		/// Drawn on a kind button that the limitter locks off, in place of the plain off sprite.
		/// </summary>
		public Sprite BtnNgImage;

		/// <summary>
		/// ボタン選択状態(デーモン)
		/// </summary>
		public bool daemon_enable = true;
		/// <summary>
		/// ボタン選択状態(怪物)
		/// </summary>
		public bool monster_enable = true;
		/// <summary>
		/// ボタン選択状態(ギミック)
		/// </summary>
		public bool gimmick_enable = true;
		/// <summary>
		/// ボタン選択状態（ボイド）
		/// </summary>
		public bool void_enable = true;
		/// <summary>
		/// ボタン選択状態（火）
		/// </summary>
		public bool fire_enable = true;
		/// <summary>
		/// ボタン選択状態（水）
		/// </summary>
		public bool water_enable = true;
		/// <summary>
		/// ボタン選択状態（地）
		/// </summary>
		public bool earth_enable = true;
		/// <summary>
		/// ボタン選択状態（光）
		/// </summary>
		public bool light_enable = true;
		/// <summary>
		/// ボタン選択状態（闇）
		/// </summary>
		public bool dark_enable = true;
		/// <summary>
		/// ボタン選択状態（星１）
		/// </summary>
		public bool rarity1_enable = true;
		/// <summary>
		/// ボタン選択状態（星２）
		/// </summary>
		public bool rarity2_enable = true;
		/// <summary>
		/// ボタン選択状態（星３）
		/// </summary>
		public bool rarity3_enable = true;
		/// <summary>
		/// ボタン選択状態（星４）
		/// </summary>
		public bool rarity4_enable = true;
		/// <summary>
		/// ボタン選択状態（星５）
		/// </summary>
		public bool rarity5_enable = true;
		/// <summary>
		/// ボタン選択状態（星６）
		/// </summary>
		public bool rarity6_enable = true;


		/// <summary>
		/// 確定呼出完了フラグ
		/// </summary>
		public bool commit = false;
		/// <summary>
		/// キャンセル呼出完了フラグ
		/// </summary>
		public bool cancel = false;

		/// <summary>
		/// 変更を検知
		/// </summary>
		public bool isChange
		{
			// Compares with the all-on state rather than with the saved file: it is true whenever
			// any element or rarity flag is currently off.
			get { return GetIsChange(); }
		}

		/// <summary>
		/// False by default and never cleared in this class; when true the limitter name is added
		/// to the file name.
		/// </summary>
		bool useSavePathWithLimitter;

        /// <summary>
        /// Has to run before Start for the initial load to use the limitter-specific file; calling
        /// it later makes OnClickCommit write to a different file than the one that was loaded.
        /// </summary>
        public void SetUseSavePathWithLimitter()
        {
			useSavePathWithLimitter = true;
		}

		public string SavePath
		{
			get
			{
				// Recomputed on every read from the current limitter and flag, so changing either
				// between load and commit changes which file is written.
				return GetSavePath(limitter, useSavePathWithLimitter);
			}
		}

		public static string GetSavePath(dmCharaListFilter.Limitter limitter, bool useSavePathWithLimitter)
		{
			// Example: limitter MonsterOnly with the flag set gives "_MonsterOnly"; with the flag
			// clear the suffix is empty.
			string limit = useSavePathWithLimitter ? ("_" + limitter.ToString()) : string.Empty;
			// The current scene name is part of the path, so each scene keeps its own file and
			// dmSceneController.Instance must exist when this runs; example: sceneName "Party"
			// with the suffix above gives "/charalist/filter_Party_MonsterOnly.json".
			return "/charalist/filter_" + dmSceneController.Instance.sceneName + limit + ".json";
		}


		/// <summary>
		/// 起動時に呼出
		/// </summary>
		void Start()
		{
			// ボタン選択状態の初期化
			// 全てオン
			daemon_enable = true;
			monster_enable = true;
			gimmick_enable = true;
			void_enable = true;
			fire_enable = true;
			water_enable = true;
			earth_enable = true;
			light_enable = true;
			dark_enable = true;
			rarity1_enable = true;
			rarity2_enable = true;
			rarity3_enable = true;
			rarity4_enable = true;
			rarity5_enable = true;
			rarity6_enable = true;
			// Both close flags start false, so commit turns true only after OnClickCommit or
			// OnClickCancel runs.
			commit = false;
			cancel = false;

			// Loading after the reset means any flag the load does not set stays on; Parse stops
			// at the first missing key, so keys after it stay on too. UpdateBtn then runs after
			// the load, so the sprites show the loaded values and the limitter overrides loaded
			// kind flags.
			JsonTool.LoadFromFile(this.SavePath, this);

			// ボタンの初期化
			UpdateBtn();
		}

		/// <summary>
		/// 確定処理
		/// </summary>
		public void OnClickCommit()
		{
            // Writes before setting commit, so the file already holds the current flags, including
            // kind flags forced by UpdateBtn, by the time commit reads true.
            JsonTool.WriteToFile(this.SavePath, this);

            this.commit = true;
			this.cancel = false;

		}

		/// <summary>
		/// キャンセル処理
		/// </summary>
		public void OnClickCancel()
		{
			// Sets commit as well, so commit marks that the panel closed either way and cancel
			// tells which; nothing is written or restored, so the file keeps the last committed
			// values while the fields keep the edits.
			this.commit = true;
			this.cancel = true;
		}

		/// <summary>
		/// 全選択処理(全てオン)
		/// </summary>
		public void OnClickAllSelect()
		{

			// Kind flags are touched only with no limitter; under CharaOnly daemon and monster
			// keep their values, and under the single-kind limits UpdateBtn forces them anyway.
			if (this.limitter == Limitter.None)
			{
				daemon_enable = true;
				monster_enable = true;
				gimmick_enable = true;
			}
			void_enable = true;
			fire_enable = true;
			water_enable = true;
			earth_enable = true;
			light_enable = true;
			dark_enable = true;
			rarity1_enable = true;
			rarity2_enable = true;
			rarity3_enable = true;
			rarity4_enable = true;
			rarity5_enable = true;
			rarity6_enable = true;

			UpdateBtn();
		}

		/// <summary>
		/// 全選択解除処理(全てオフ)
		/// </summary>
		public void OnClickAllReset()
		{

			// Same rule as OnClickAllSelect: under any limitter the kind flags are left alone
			// here, and UpdateBtn then reapplies the forced ones.
			if (this.limitter == Limitter.None)
			{
				daemon_enable = false;
				monster_enable = false;
				gimmick_enable = false;
			}
			void_enable = false;
			fire_enable = false;
			water_enable = false;
			earth_enable = false;
			light_enable = false;
			dark_enable = false;
			rarity1_enable = false;
			rarity2_enable = false;
			rarity3_enable = false;
			rarity4_enable = false;
			rarity5_enable = false;
			rarity6_enable = false;

			UpdateBtn();
		}



		/// <summary>
		/// 各種ボタン押下
		/// </summary>
		/// <param name="name">ボタンGameObject名</param>
		public void OnClickButton(string name)
		{

			// Keys match the JSON keys used by Parse and Write, so a button can pass the same name
			// it is saved under; the dictionary is rebuilt on every click.
			var ChangeDict = new Dictionary<string, int>(15) {
				{"daemon", 0},
				{"monster", 1},
				{"gimmick", 2},
				{"void", 3},
				{"fire", 4},
				{"water", 5},
				{"earth", 6},
				{"light", 7},
				{"dark", 8},
				{"rare1", 9},
				{"rare2", 10},
				{"rare3", 11},
				{"rare4", 12},
				{"rare5", 13},
				{"rare6", 14},
			};

			int typeKeyToChange;
			// A null or unknown name toggles nothing but still falls through to UpdateBtn, which
			// redraws and reapplies the limitter.
			if ( ( name != null ) && ChangeDict.TryGetValue(name, out typeKeyToChange) )
			{
				switch(typeKeyToChange)
				{
					case 0:
						// Daemon and monster toggle only with no limitter or under CharaOnly;
						// under the single-kind limits the click is ignored.
						if ((this.limitter == Limitter.None) || (this.limitter == Limitter.CharaOnly))
						{
							daemon_enable = !daemon_enable;
						}
						break;
					case 1:
						if ((this.limitter == Limitter.None) || (this.limitter == Limitter.CharaOnly))
						{
							monster_enable = !monster_enable;
						}
						break;
					case 2:
						// Gimmick toggles only with no limitter, since CharaOnly keeps it off.
						if (this.limitter == Limitter.None)
						{
							gimmick_enable = !gimmick_enable;
						}
						break;
					// Element and rarity flags toggle under every limitter.
					case 3:
						void_enable = !void_enable;
						break;
					case 4:
						fire_enable = !fire_enable;
						break;
					case 5:
						water_enable = !water_enable;
						break;
					case 6:
						earth_enable = !earth_enable;
						break;
					case 7:
						light_enable = !light_enable;
						break;
					case 8:
						dark_enable = !dark_enable;
						break;
					case 9:
						rarity1_enable = !rarity1_enable;
						break;
					case 10:
						rarity2_enable = !rarity2_enable;
						break;
					case 11:
						rarity3_enable = !rarity3_enable;
						break;
					case 12:
						rarity4_enable = !rarity4_enable;
						break;
					case 13:
						rarity5_enable = !rarity5_enable;
						break;
					case 14:
						rarity6_enable = !rarity6_enable;
						break;
				}
			}
			UpdateBtn();
		}


		/// <summary>
		/// Redraws every button from the flags and, as a side effect, enforces the limitter on the
		/// kind flags, so it has to run after any flag change for those flags to match the
		/// limitter.
		/// </summary>
		void UpdateBtn()
		{

			// With no limitter all three kind buttons are clickable and drawn from their flags.
			if (this.limitter == Limitter.None)
			{
				if (DaemonBtn != null)
					DaemonBtn.GetComponent<UnityEngine.UI.Button>().interactable = true;
				if (MonsterBtn != null)
					MonsterBtn.GetComponent<UnityEngine.UI.Button>().interactable = true;
				if (GimmickBtn != null)
					GimmickBtn.GetComponent<UnityEngine.UI.Button>().interactable = true;
				if (DaemonBtn != null)
					DaemonBtn.GetComponent<UnityEngine.UI.Image>().sprite = daemon_enable ? BtnOnImage : BtnOffImage;
				if (MonsterBtn != null)
					MonsterBtn.GetComponent<UnityEngine.UI.Image>().sprite = monster_enable ? BtnOnImage : BtnOffImage;
				if (GimmickBtn != null)
					GimmickBtn.GetComponent<UnityEngine.UI.Image>().sprite = gimmick_enable ? BtnOnImage : BtnOffImage;
			}
			else if (this.limitter == Limitter.DaemonOnly)
			{
				// The single-kind limits disable all three kind buttons and draw the allowed kind
				// on and the others with the locked sprite, whatever the flags hold.
				if (DaemonBtn != null)
					DaemonBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
				if (MonsterBtn != null)
					MonsterBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
				if (GimmickBtn != null)
					GimmickBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
				if (DaemonBtn != null)
					DaemonBtn.GetComponent<UnityEngine.UI.Image>().sprite = BtnOnImage;
				if (MonsterBtn != null)
					MonsterBtn.GetComponent<UnityEngine.UI.Image>().sprite = BtnNgImage;
				if (GimmickBtn != null)
					GimmickBtn.GetComponent<UnityEngine.UI.Image>().sprite = BtnNgImage;


				// Overwrites whatever Start loaded or a click set, so after each redraw these
				// three flags match the limitter.
				daemon_enable = true;
				monster_enable = false;
				gimmick_enable = false;
			}
			else if (this.limitter == Limitter.MonsterOnly)
			{
				if (DaemonBtn != null)
					DaemonBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
				if (MonsterBtn != null)
					MonsterBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
				if (GimmickBtn != null)
					GimmickBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
				if (DaemonBtn != null)
					DaemonBtn.GetComponent<UnityEngine.UI.Image>().sprite = BtnNgImage;
				if (MonsterBtn != null)
					MonsterBtn.GetComponent<UnityEngine.UI.Image>().sprite = BtnOnImage;
				if (GimmickBtn != null)
					GimmickBtn.GetComponent<UnityEngine.UI.Image>().sprite = BtnNgImage;


				daemon_enable = false;
				monster_enable = true;
				gimmick_enable = false;
			}
			else if (this.limitter == Limitter.GimmickOnly)
			{
				if (DaemonBtn != null)
					DaemonBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
				if (MonsterBtn != null)
					MonsterBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
				if (GimmickBtn != null)
					GimmickBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
				if (DaemonBtn != null)
					DaemonBtn.GetComponent<UnityEngine.UI.Image>().sprite = BtnNgImage;
				if (MonsterBtn != null)
					MonsterBtn.GetComponent<UnityEngine.UI.Image>().sprite = BtnNgImage;
				if (GimmickBtn != null)
					GimmickBtn.GetComponent<UnityEngine.UI.Image>().sprite = BtnOnImage;

				daemon_enable = false;
				monster_enable = false;
				gimmick_enable = true;
			}
			else if (this.limitter == Limitter.CharaOnly)
			{
				//キャラ系のみ選択可能
				if (DaemonBtn != null)
					DaemonBtn.GetComponent<UnityEngine.UI.Button>().interactable = true;
				if (MonsterBtn != null)
					MonsterBtn.GetComponent<UnityEngine.UI.Button>().interactable = true;
				if (GimmickBtn != null)
					GimmickBtn.GetComponent<UnityEngine.UI.Button>().interactable = false;
				if (DaemonBtn != null)
					DaemonBtn.GetComponent<UnityEngine.UI.Image>().sprite = daemon_enable ? BtnOnImage : BtnOffImage;
				if (MonsterBtn != null)
					MonsterBtn.GetComponent<UnityEngine.UI.Image>().sprite = monster_enable ? BtnOnImage : BtnOffImage;
				if (GimmickBtn != null)
					GimmickBtn.GetComponent<UnityEngine.UI.Image>().sprite = BtnNgImage;

				// Only gimmick is forced here; daemon and monster keep the user's choice and may
				// both be off.
				gimmick_enable = false;

			}

			// These twelve buttons stay clickable under every limitter; only their sprite changes.
			VoidBtn.GetComponent<UnityEngine.UI.Image>().sprite = void_enable ? BtnOnImage : BtnOffImage;
			FireBtn.GetComponent<UnityEngine.UI.Image>().sprite = fire_enable ? BtnOnImage : BtnOffImage;
			WaterBtn.GetComponent<UnityEngine.UI.Image>().sprite = water_enable ? BtnOnImage : BtnOffImage;
			EarthBtn.GetComponent<UnityEngine.UI.Image>().sprite = earth_enable ? BtnOnImage : BtnOffImage;
			LightBtn.GetComponent<UnityEngine.UI.Image>().sprite = light_enable ? BtnOnImage : BtnOffImage;
			DarkBtn.GetComponent<UnityEngine.UI.Image>().sprite = dark_enable ? BtnOnImage : BtnOffImage;
			Rarity1Btn.GetComponent<UnityEngine.UI.Image>().sprite = rarity1_enable ? BtnOnImage : BtnOffImage;
			Rarity2Btn.GetComponent<UnityEngine.UI.Image>().sprite = rarity2_enable ? BtnOnImage : BtnOffImage;
			Rarity3Btn.GetComponent<UnityEngine.UI.Image>().sprite = rarity3_enable ? BtnOnImage : BtnOffImage;
			Rarity4Btn.GetComponent<UnityEngine.UI.Image>().sprite = rarity4_enable ? BtnOnImage : BtnOffImage;
			Rarity5Btn.GetComponent<UnityEngine.UI.Image>().sprite = rarity5_enable ? BtnOnImage : BtnOffImage;
			Rarity6Btn.GetComponent<UnityEngine.UI.Image>().sprite = rarity6_enable ? BtnOnImage : BtnOffImage;
		}

		/// <summary>
		/// Reads all fifteen keys in the order Write emits them; the first missing or unreadable
		/// key ends parsing with JsonTool.Log's result, and fields after it keep their current
		/// values.
		/// </summary>
		public bool Parse(JSONObject json)
		{
			// A root that is not a JSON object is rejected before any field is read, so no flag
			// changes.
			if ( ! json.IsObject ) { return JsonTool.Log( "must be object" ); }
			if ( ! json.GetField( ref daemon_enable, "daemon" ) ) { return JsonTool.Log( "daemon" ); }
			if ( ! json.GetField( ref monster_enable, "monster" ) ) { return JsonTool.Log( "monster" ); }
			if ( ! json.GetField( ref gimmick_enable, "gimmick" ) ) { return JsonTool.Log( "gimmick" ); }
			if ( ! json.GetField( ref void_enable, "void" ) ) { return JsonTool.Log( "void" ); }
			if ( ! json.GetField( ref fire_enable, "fire" ) ) { return JsonTool.Log( "fire" ); }
			if ( ! json.GetField( ref water_enable, "water" ) ) { return JsonTool.Log( "water" ); }
			if ( ! json.GetField( ref earth_enable, "earth" ) ) { return JsonTool.Log( "earth" ); }
			if ( ! json.GetField( ref light_enable, "light" ) ) { return JsonTool.Log( "light" ); }
			if ( ! json.GetField( ref dark_enable, "dark" ) ) { return JsonTool.Log( "dark" ); }
			if ( ! json.GetField( ref rarity1_enable, "rare1" ) ) { return JsonTool.Log( "rare1" ); }
			if ( ! json.GetField( ref rarity2_enable, "rare2" ) ) { return JsonTool.Log( "rare2" ); }
			if ( ! json.GetField( ref rarity3_enable, "rare3" ) ) { return JsonTool.Log( "rare3" ); }
			if ( ! json.GetField( ref rarity4_enable, "rare4" ) ) { return JsonTool.Log( "rare4" ); }
			if ( ! json.GetField( ref rarity5_enable, "rare5" ) ) { return JsonTool.Log( "rare5" ); }
			if ( ! json.GetField( ref rarity6_enable, "rare6" ) ) { return JsonTool.Log( "rare6" ); }

			return true;
		}

		/// <summary>
		/// Emits every flag, kind flags included, under the keys Parse and OnClickButton use;
		/// renaming a key here alone makes saved files stop parsing at that key.
		/// </summary>
		public void Write( JsonTool.Writer writer )
		{
			writer.BeginObject();
			writer.Write( "daemon", daemon_enable );
			writer.Write( "monster", monster_enable );
			writer.Write( "gimmick", gimmick_enable );
			writer.Write( "void", void_enable );
			writer.Write( "fire", fire_enable );
			writer.Write( "water", water_enable );
			writer.Write( "earth", earth_enable );
			writer.Write( "light", light_enable );
			writer.Write( "dark", dark_enable );
			writer.Write( "rare1", rarity1_enable );
			writer.Write( "rare2", rarity2_enable );
			writer.Write( "rare3", rarity3_enable );
			writer.Write( "rare4", rarity4_enable );
			writer.Write( "rare5", rarity5_enable );
			writer.Write( "rare6", rarity6_enable );
			writer.EndObject();
		}


		/// <summary>
		/// True when any element or rarity flag is off; kind flags are not checked, so a limitter
		/// that forces kinds off still leaves this false. Example: with only rarity6_enable off,
		/// every test passes until the last one, which returns true.
		/// </summary>
		bool GetIsChange()
		{
			if (void_enable == false)
				return true;
			if (fire_enable == false)
				return true;
			if (water_enable == false)
				return true;
			if (earth_enable == false)
				return true;
			if (light_enable == false)
				return true;
			if (dark_enable == false)
				return true;
			if (rarity1_enable == false)
				return true;
			if (rarity2_enable == false)
				return true;
			if (rarity3_enable == false)
				return true;
			if (rarity4_enable == false)
				return true;
			if (rarity5_enable == false)
				return true;
			if (rarity6_enable == false)
				return true;
			return false;
		}

		/// <summary>
		/// 表示フィルターか否か判定
		/// </summary>
		public bool IsFiltering(ICharaListItemProperty property, dmCharaListItem item)
		{
			// True means the item passes: it is rejected only if the flag for its element or for
			// its rarity is off. Kind flags are not consulted, and a division outside these six
			// cases skips this check.
			switch (property.division(item))
			{
				case dmElementData.DivisionType.Void:
					if (void_enable == false)
						return false;
					break;
				case dmElementData.DivisionType.Fire:
					if (fire_enable == false)
						return false;
					break;
				case dmElementData.DivisionType.Water:
					if (water_enable == false)
						return false;
					break;
				case dmElementData.DivisionType.Earth:
					if (earth_enable == false)
						return false;
					break;
				case dmElementData.DivisionType.Light:
					if (light_enable == false)
						return false;
					break;
				case dmElementData.DivisionType.Dark:
					if (dark_enable == false)
						return false;
					break;
			}

			// Rarities outside 1 to 6 match no case and pass. Example: a Water item of rarity 3,
			// with water on and rarity3 off, returns false here; the same item at rarity 7 returns
			// true.
			switch (property.rarity(item))
			{
				case 1:
					if (rarity1_enable == false)
						return false;
					break;
				case 2:
					if (rarity2_enable == false)
						return false;
					break;
				case 3:
					if (rarity3_enable == false)
						return false;
					break;
				case 4:
					if (rarity4_enable == false)
						return false;
					break;
				case 5:
					if (rarity5_enable == false)
						return false;
					break;
				case 6:
					if (rarity6_enable == false)
						return false;
					break;
			}
			return true;
		}

		/// <summary>
		/// Detached copy of the fifteen flags with the same JSON format and tests, for reading
		/// saved filters without a dmCharaListFilter in the scene; it has no limitter, buttons or
		/// close flags.
		/// </summary>
		public class FilterData : JsonTool.IJsonConvetable
		{

			/// <summary>
			/// ボタン選択状態(デーモン)
			/// </summary>
			public bool daemon_enable = true;
			/// <summary>
			/// ボタン選択状態(怪物)
			/// </summary>
			public bool monster_enable = true;
			/// <summary>
			/// ボタン選択状態(ギミック)
			/// </summary>
			public bool gimmick_enable = true;
			/// <summary>
			/// ボタン選択状態（ボイド）
			/// </summary>
			public bool void_enable = true;
			/// <summary>
			/// ボタン選択状態（火）
			/// </summary>
			public bool fire_enable = true;
			/// <summary>
			/// ボタン選択状態（水）
			/// </summary>
			public bool water_enable = true;
			/// <summary>
			/// ボタン選択状態（地）
			/// </summary>
			public bool earth_enable = true;
			/// <summary>
			/// ボタン選択状態（光）
			/// </summary>
			public bool light_enable = true;
			/// <summary>
			/// ボタン選択状態（闇）
			/// </summary>
			public bool dark_enable = true;
			/// <summary>
			/// ボタン選択状態（星１）
			/// </summary>
			public bool rarity1_enable = true;
			/// <summary>
			/// ボタン選択状態（星２）
			/// </summary>
			public bool rarity2_enable = true;
			/// <summary>
			/// ボタン選択状態（星３）
			/// </summary>
			public bool rarity3_enable = true;
			/// <summary>
			/// ボタン選択状態（星４）
			/// </summary>
			public bool rarity4_enable = true;
			/// <summary>
			/// ボタン選択状態（星５）
			/// </summary>
			public bool rarity5_enable = true;
			/// <summary>
			/// ボタン選択状態（星６）
			/// </summary>
			public bool rarity6_enable = true;

			/// <summary>
			/// Reads the file the component uses for the same limitter and flag, and any field the
			/// load does not set stays true. Kind flags come back as they were at the last commit,
			/// which already carry UpdateBtn's forced values.
			/// </summary>
			public static FilterData Load(Limitter limitter, bool useSavePathWithLimitter)
			{
				FilterData ret = new FilterData();

				JsonTool.LoadFromFile(dmCharaListFilter.GetSavePath(limitter, useSavePathWithLimitter), ret);

				return ret;
			}


			/// <summary>
			/// 変更を検知
			/// </summary>
			public bool isChange
			{
				// Same test as GetIsChange: any element or rarity flag off gives true, and kind
				// flags are ignored.
				get
				{
					if (void_enable == false)
						return true;
					if (fire_enable == false)
						return true;
					if (water_enable == false)
						return true;
					if (earth_enable == false)
						return true;
					if (light_enable == false)
						return true;
					if (dark_enable == false)
						return true;
					if (rarity1_enable == false)
						return true;
					if (rarity2_enable == false)
						return true;
					if (rarity3_enable == false)
						return true;
					if (rarity4_enable == false)
						return true;
					if (rarity5_enable == false)
						return true;
					if (rarity6_enable == false)
						return true;
					return false;
				}
			}

			/// <summary>
			/// Same key order and early exit as the outer Parse, so a file written by either class
			/// loads in the other.
			/// </summary>
			public bool Parse(JSONObject json)
			{
				if (!json.IsObject) { return JsonTool.Log("must be object"); }
				if (!json.GetField(ref daemon_enable, "daemon")) { return JsonTool.Log("daemon"); }
				if (!json.GetField(ref monster_enable, "monster")) { return JsonTool.Log("monster"); }
				if (!json.GetField(ref gimmick_enable, "gimmick")) { return JsonTool.Log("gimmick"); }
				if (!json.GetField(ref void_enable, "void")) { return JsonTool.Log("void"); }
				if (!json.GetField(ref fire_enable, "fire")) { return JsonTool.Log("fire"); }
				if (!json.GetField(ref water_enable, "water")) { return JsonTool.Log("water"); }
				if (!json.GetField(ref earth_enable, "earth")) { return JsonTool.Log("earth"); }
				if (!json.GetField(ref light_enable, "light")) { return JsonTool.Log("light"); }
				if (!json.GetField(ref dark_enable, "dark")) { return JsonTool.Log("dark"); }
				if (!json.GetField(ref rarity1_enable, "rare1")) { return JsonTool.Log("rare1"); }
				if (!json.GetField(ref rarity2_enable, "rare2")) { return JsonTool.Log("rare2"); }
				if (!json.GetField(ref rarity3_enable, "rare3")) { return JsonTool.Log("rare3"); }
				if (!json.GetField(ref rarity4_enable, "rare4")) { return JsonTool.Log("rare4"); }
				if (!json.GetField(ref rarity5_enable, "rare5")) { return JsonTool.Log("rare5"); }
				if (!json.GetField(ref rarity6_enable, "rare6")) { return JsonTool.Log("rare6"); }

				return true;
			}

			/// <summary>
			/// Must stay in step with the outer Write, since both classes read and write the same
			/// file.
			/// </summary>
			public void Write(JsonTool.Writer writer)
			{
				writer.BeginObject();
				writer.Write("daemon", daemon_enable);
				writer.Write("monster", monster_enable);
				writer.Write("gimmick", gimmick_enable);
				writer.Write("void", void_enable);
				writer.Write("fire", fire_enable);
				writer.Write("water", water_enable);
				writer.Write("earth", earth_enable);
				writer.Write("light", light_enable);
				writer.Write("dark", dark_enable);
				writer.Write("rare1", rarity1_enable);
				writer.Write("rare2", rarity2_enable);
				writer.Write("rare3", rarity3_enable);
				writer.Write("rare4", rarity4_enable);
				writer.Write("rare5", rarity5_enable);
				writer.Write("rare6", rarity6_enable);
				writer.EndObject();
			}

			/// <summary>
			/// 表示フィルターか否か判定
			/// </summary>
			public bool IsFiltering(ICharaListItemProperty property, dmCharaListItem item)
			{
				// Same rules as the outer IsFiltering: divisions outside the six cases and
				// rarities outside 1 to 6 pass.
				switch (property.division(item))
				{
					case dmElementData.DivisionType.Void:
						if (void_enable == false)
							return false;
						break;
					case dmElementData.DivisionType.Fire:
						if (fire_enable == false)
							return false;
						break;
					case dmElementData.DivisionType.Water:
						if (water_enable == false)
							return false;
						break;
					case dmElementData.DivisionType.Earth:
						if (earth_enable == false)
							return false;
						break;
					case dmElementData.DivisionType.Light:
						if (light_enable == false)
							return false;
						break;
					case dmElementData.DivisionType.Dark:
						if (dark_enable == false)
							return false;
						break;
				}

				switch (property.rarity(item))
				{
					case 1:
						if (rarity1_enable == false)
							return false;
						break;
					case 2:
						if (rarity2_enable == false)
							return false;
						break;
					case 3:
						if (rarity3_enable == false)
							return false;
						break;
					case 4:
						if (rarity4_enable == false)
							return false;
						break;
					case 5:
						if (rarity5_enable == false)
							return false;
						break;
					case 6:
						if (rarity6_enable == false)
							return false;
						break;
				}
				return true;
			}
		}
	}

}
