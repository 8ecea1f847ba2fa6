/*
 * Represents a group node in the quest tree: it parses a list of child quest numbers, resolves
 * them into records through the quest set and derives its own status from those children. MakeTree
 * must run before MakeStatus, since the status is read from the resolved childData.
 */
using System.Collections.Generic;
using UnityEngine;

/**
 * クエスト情報のグループ化されるデータ。最終的にchapterで表示するが部分構造によっていくつかに分割されている。
 */
public class dmQuestGroupData : dmQuestBaseData, JsonTool.IJsonConvetable {
	#region データメンバ
	public List<int> children = new List<int>();
	public List<dmQuestBaseData> childData = new List<dmQuestBaseData>();
	#endregion

	public dmQuestGroupData() {
		this.kind = Kind.Group;
	}

    #region パース
    /// <summary>
    /// A child given as a string must parse as a nonzero integer, and any child that is neither
    /// string nor number stays 0; either case fails the whole parse. Example: ["3", 4] gives [3,
    /// 4], while ["x"] or [0] fails.
    /// </summary>
    public override bool Parse(JSONObject json) {
		if( !base.Parse(json) ) return false;

		this.children.Clear();
		if( json.HasField( "children" ) ) {
			var childset = json["children"];
			if(!childset.IsArray) return false;
			foreach( var child in childset.list ) {
				int no = 0;
				if( child.IsString && !int.TryParse( child.str, out no ) ) return false;
				if( child.IsNumber ) no = (int)child.i;
				if( no == 0 ) return false;
				children.Add( no );
			}
		}
		return true;
    }
	public override void WriteBody( JsonTool.Writer writer ) {
		base.WriteBody( writer );
		writer.Write( "children", children );
	}
	#endregion

    #region データ初期化
    /// <summary>
    /// Numbers with no record are skipped silently; each record that is found gets this group as
    /// its parent.
    /// </summary>
    public override void MakeTree( dmQuestDataSet questset ) {
		base.MakeTree( questset );
		this.childData.Clear();
		foreach( var child in children ) {
			var obj = questset.Find(child);
			if( obj != null ) {
				obj.SetParent(this);
				childData.Add( obj );
			}
		}
	}

    // ノードのステータスデータを作成
	public override void MakeStatus() {
		// Refreshes every child first. The group is Hidden unless some child status compares
		// greater than Hidden; otherwise it takes the smallest child status that compares greater
		// than Close, or Close when none does.
		var close_status = dmQuestData.Status.Close;
		var hidden_status = dmQuestData.Status.Hidden;
        foreach ( var data in childData )
        {
            data.MakeStatus();
            if (hidden_status < data.status)
                hidden_status = data.status;
            if (data.status <= dmQuestData.Status.Close)
                continue;
            if (close_status > data.status || close_status == dmQuestData.Status.Close)
                close_status = data.status;
        }
		if( hidden_status == dmQuestData.Status.Hidden ) {
			this.status = dmQuestData.Status.Hidden;
		} else {
			this.status = close_status;
		}
	}
	#endregion
}
