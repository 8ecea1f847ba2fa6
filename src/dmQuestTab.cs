/*
 * Describes one tab of the quest list: its JSON form is parsed with per-field defaults and written
 * back, its child numbers are resolved into records through the quest set, and status refresh is
 * pushed down to those records. A tab keeps both children, the ordered numbers it shows, and
 * quests, a separate set of numbers. Equality compares every parsed field, with children in order
 * and quests as a set, and the hash uses only id, which equal tabs always share.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/** クエスト情報のタブ描画グループ単位 */
public class dmQuestTab : JsonTool.IJsonConvetable {
    // tabタイプ ソート方法
    public enum SortOrder
    {
        NoSort = 0, // ソートしない
        NoPlay = 1, // プレイ可能順
        Section = 2, // 章順
        SectionNoPlay = 3, // 章とプレイ順
    }

	public String id;

	public dmQuestData.Genre genre;
    public string title;

    public string icon;
    public string bg;
    public string bundle;

    public dmQuestTab.SortOrder sortorder;

    /// <summary>
    /// Null when the JSON has no autoloader field; otherwise it holds one or more strings.
    /// </summary>
    public List<String> autoloader = null;

	public List<int> children = new List<int>();
	/// <summary>
	/// Filled only by MakeTree or by direct adds; it is neither parsed nor written.
	/// </summary>
	private List<dmQuestBaseData> childData_ = new List<dmQuestBaseData>();
    public List<dmQuestBaseData> childData { get { return childData_; } }

    /// <summary>
    /// Unordered, so duplicates in the JSON collapse and Write emits them in set enumeration order.
    /// </summary>
    public HashSet<int> quests = new HashSet<int>();


	/// <summary>
	/// Both properties are computed on each access; icon_resource returns a new object every time
	/// and is null when icon is null.
	/// </summary>
	public string icon_bundle { get { return IconBundlePath(); } }
	public dmResourceData icon_resource { get { return icon == null ? null : new dmResourceData("questicon/", icon_bundle, icon ); } }

	#region アクセサ
    /// <summary>
    /// An explicit bundle wins; otherwise the bundle is the lowercased icon name plus .bundle, so
    /// icon EvtA gives evta.bundle. With no icon the result is null even when bundle is set.
    /// </summary>
    private string IconBundlePath()
    {
		if (icon == null) return null;
        if (bundle != null)
        {
            return bundle;
        }
        return icon.ToLower() + ".bundle";
    }
    #endregion

	#region パース
    /// <summary>
    /// genre and id are required and the other fields fall back to defaults. A bg value of the
    /// wrong type fails the parse, while a wrong-typed bundle, icon or title just becomes null or
    /// the default.
    /// </summary>
    public bool Parse(JSONObject json) {
		if(!json.IsObject) return JsonTool.Log( "NOT OBJECT", false );
		if(!json.HasField( "genre" )) return JsonTool.Log( "genre not found", false );
		if(!json.GetField(ref id, "id")) return JsonTool.Log( "id", false );
		if(!JsonTool.TryParse(json["genre"], ref this.genre)) return JsonTool.Log( "genre", false );
		if(json.HasField( "title" )) {
			if(!json.GetField(ref title, "title")) title = null;
			// An empty or unreadable title takes the genre's default title.
			if( string.IsNullOrEmpty(title) ) {
				title = GetDefaultTitle(this.genre);
			}
		} else {
			title = GetDefaultTitle(this.genre);
		}

		if(json.HasField( "bg" )) {
			if(!json.GetField(ref bg, "bg")) return JsonTool.Log( "bg", false );
			if( string.IsNullOrEmpty(bg) ) bg = null;
		} else {
			bg = null;
		}
		if(json.HasField( "bundle" )) {
			if(!json.GetField(ref bundle, "bundle")) bundle = null;
			if( string.IsNullOrEmpty(bundle) ) bundle = null;
		} else {
			bundle = null;
		}
		if(json.HasField( "icon" )) {
			if(!json.GetField(ref icon, "icon")) icon = null;
			if( string.IsNullOrEmpty(icon) ) icon = null;
		} else {
			icon = null;
		}

		if(json.HasField( "sortorder" )) {
			if(!JsonTool.TryParse<SortOrder>(json["sortorder"], ref this.sortorder)) return JsonTool.Log( "sortorder", false );
		} else {
			this.sortorder = SortOrder.NoSort;
		}

		// Accepts an array of strings or a single string; a non-string array element or any other
		// shape fails the parse.
		if( json.HasField( "autoloader" ) ) {
			this.autoloader = new List<string>();

			var jloader = json["autoloader"];
			if( jloader.IsArray ) {
				foreach( var one in jloader.list ) {
					if( !one.IsString ) return JsonTool.Log( "autoloader:"+one, false );
					this.autoloader.Add( one.str );
				}
			} else if( jloader.IsString ) {
				this.autoloader.Add( jloader.str );
			} else {
				return JsonTool.Log( "autoloader broken format:"+jloader, false );
			}
		} else {
			this.autoloader = null;
		}

		// children accepts an array or object of numbers or numeric strings, or a single number or
		// string; other entries are skipped silently. Example: ["3", 4, "x"] gives [3, 4].
		children.Clear();
		if( json.HasField( "children" ) ) {
			int no = 0;
			var jchildset = json["children"];
			if( jchildset.IsArray || jchildset.IsObject ) {
				foreach( var child in jchildset.list ) {
					if( child.IsNumber ) {
						children.Add((int)child.i);
					} else if( int.TryParse( child.str, out no ) ) {
						children.Add(no);
					}
				}
			} else if( jchildset.IsNumber ) {
				children.Add((int)jchildset.i);
			} else if( int.TryParse( jchildset.str, out no ) ) {
				children.Add(no);
			}
		}

		// Same rules as children, but the numbers go into a set.
		quests.Clear();
		if( json.HasField( "quests" ) ) {
			int no = 0;
			var jquestset = json["quests"];
			if( jquestset.IsArray || jquestset.IsObject ) {
				foreach( var quest in jquestset.list ) {
					if( quest.IsNumber ) {
						quests.Add((int)quest.i);
					} else if( int.TryParse( quest.str, out no ) ) {
						quests.Add(no);
					}
				}
			} else if( jquestset.IsNumber ) {
				quests.Add((int)jquestset.i);
			} else if( int.TryParse( jquestset.str, out no ) ) {
				quests.Add( no );
			}
		}
		return true;
	}
	/// <summary>
	/// Null icon, bg, bundle and autoloader are omitted, so Parse reading this output restores them
	/// as null.
	/// </summary>
	public void Write( JsonTool.Writer writer ) {
		writer.BeginObject();
		writer.Write( "id", id );
		writer.Write( "genre", genre );
		writer.Write( "title", title );
		if( icon != null ) writer.Write( "icon", icon );
		if( bg != null ) writer.Write( "bg", bg );
		if( bundle != null ) writer.Write( "bundle", bundle );
		writer.Write( "sortorder", sortorder );
		if( children != null ) writer.Write( "children", children );
		if( quests != null ) writer.Write( "quests", quests );
		if( autoloader != null ) writer.Write( "autoloader", autoloader );
		writer.EndObject();
	}
	#endregion

    #region データ初期化
    /// <summary>
    /// Rebuilds childData from children by number, keeping their order; numbers with no record are
    /// dropped, and unlike group MakeTree no parent is set.
    /// </summary>
    public void MakeTree( dmQuestDataSet questset ) {
		this.childData_.Clear();
		foreach( var child in children ) {
			var obj = questset.Find(child);
			if( obj != null ) childData_.Add( obj );
		}
	}

    // ノードのステータスデータを作成
    public void MakeStatus()
    {
        // Only refreshes the listed records; the tab keeps no status of its own.
        foreach (var data in childData)
        {
            data.MakeStatus();
        }
    }
    #endregion

    #region impl equals hashcode tostring

    /// <summary>
    /// Strings compare by value with ==, autoloader and children element by element in order, and
    /// quests as sets; two null collections count as equal.
    /// </summary>
    public override bool Equals(object obj) {
        dmQuestTab other = obj as dmQuestTab;
        if (other == null) return false;

        // Collections are compared by their contents; a null id throws here.
        if (!this.id.Equals(other.id)) return false;
        if (!this.genre.Equals(other.genre)) return false;
        if (this.title != other.title) return false;
        if (this.icon != other.icon) return false;
        if (this.bg != other.bg) return false;
        if (this.bundle != other.bundle) return false;
        if (this.sortorder != other.sortorder) return false;
        if (this.autoloader != null && (other.autoloader == null || !this.autoloader.SequenceEqual(other.autoloader))) return false;
        if (this.autoloader == null && other.autoloader != null) return false;

        if (this.children != null && (other.children == null || !this.children.SequenceEqual(other.children))) return false;
        if (this.children == null && other.children != null) return false;

        if (this.quests != null && (other.quests == null || !this.quests.SetEquals(other.quests))) return false;
        if (this.quests == null && other.quests != null) return false;

        return true;
    }
    /// <summary>
    /// Same checks as the override, chosen without a cast when the argument is typed as dmQuestTab.
    /// </summary>
    public bool Equals(dmQuestTab other) {
        if (other == null) return false;

        if (!this.id.Equals(other.id)) return false;
        if (!this.genre.Equals(other.genre)) return false;
        if (this.title != other.title) return false;
        if (this.icon != other.icon) return false;
        if (this.bg != other.bg) return false;
        if (this.bundle != other.bundle) return false;
        if (this.sortorder != other.sortorder) return false;
        if (this.autoloader != null && (other.autoloader == null || !this.autoloader.SequenceEqual(other.autoloader))) return false;
        if (this.autoloader == null && other.autoloader != null) return false;

        if (this.children != null && (other.children == null || !this.children.SequenceEqual(other.children))) return false;
        if (this.children == null && other.children != null) return false;

        if (this.quests != null && (other.quests == null || !this.quests.SetEquals(other.quests))) return false;
        if (this.quests == null && other.quests != null) return false;

        return true;
    }
    /// <summary>
    /// Only id is hashed; tabs that compare equal always share id, so they always share a hash.
    /// </summary>
    public override int GetHashCode() {
        return this.id.GetHashCode();
    }

	public override string ToString() {
		return "tab[" + this.id + ":" + this.title + "]";
	}
	/// <summary>
	/// Multi-line debug text: a header line, then genre, icon and sortorder lines indented two
	/// spaces deeper.
	/// </summary>
	public string Dump() {
		var sb = new StringBuilder();
		Dump(sb, "");
		return sb.ToString();
	}
	public void Dump(StringBuilder sb, string tab = "") {
		sb.Append(tab);
		sb.Append(ToString());
		sb.Append( "\n");
		tab += "  ";
		sb.Append( tab);
		sb.Append( "genre:" );
		sb.Append( genre.ToString());
		sb.Append( "\n");
		sb.Append( tab);
		sb.Append( "icon:" );
		sb.Append( (icon == null) ? "icon is null" : icon);
		if (bg != null)
		{
			sb.Append(", bg:");
			sb.Append(bg);
		}
        if (bundle != null)
        {
            sb.Append(", bundle:");
            sb.Append(bundle);
        }
        sb.Append( "\n");
		sb.Append(tab);
		sb.Append( "sortorder:" );
		sb.Append( sortorder.ToString());
		sb.Append( "\n");
		// The children line gets no indent and no trailing newline, and every number is followed
		// by a comma.
		if( children != null ) {
			sb.Append( "children:");
			foreach(var child in children) {
				sb.Append(child);
				sb.Append(",");
			}
		}
	}
	/// <summary>
	/// Genres without a case get the generic quest title.
	/// </summary>
	static string GetDefaultTitle(dmQuestData.Genre genre) {
		switch( genre ) {
		case dmQuestData.Genre.MainStory: return "ストーリー";
		case dmQuestData.Genre.Normal: return "通常";
		case dmQuestData.Genre.SideStory: return "サイドストーリー";
		case dmQuestData.Genre.Event: return "イベント";
		case dmQuestData.Genre.Other: return "特殊";
		default: return "クエスト";
		}
	}
	#endregion
}
