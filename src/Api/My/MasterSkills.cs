using UnityEngine;
using System.Collections.Generic;

namespace Api.My {
/// <summary>
/// Reads the player's master skills ({no, level, exp} each) and rebuilds the player's table from
/// the catalogue entries, which take the server's level and exp, as MainMenu.All does.
/// </summary>
public class MasterSkills : ApiBase {
	public MasterSkills() : base() {}
	public override string endPoint { get { return "/my/masterskills"; } }
	public override Method method { get { return Method.Get; } }

	public override bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return false; }
		if( !json.HasField( "masterskills" ) ) { return JsonTool.Log( "masterskills", false ); }

		List<MasterSkillData> list = new List<MasterSkillData>();
		if( !JsonTool.ParseList( json["masterskills"], ref list ) ) {
			return JsonTool.Log( "masterskills", false );
		}
		// Every number must be in the catalogue before anything is changed.
		list.RemoveAll( skill => skill == null );
		var found = new List<dmMasterSkillData>();
		foreach( MasterSkillData skill in list ) {
			dmMasterSkillData data = dmMasterSkillDataSet.Get().Find( skill.no );
			if( data == null ) {
				return JsonTool.Log( "not found masterskill:" + skill.no, false );
			}
			found.Add( data );
		}
		var player = dmPlayer.Instance;
		player.masterskills.Clear();
		for( int i = 0; i < found.Count; ++i ) {
			found[i].level = list[i].level;
			found[i].exp = list[i].exp;
			player.masterskills[found[i].no] = found[i];
		}
		return true;
	}

	public override void Write( JsonTool.Writer writer )
	{
	}
}
}
