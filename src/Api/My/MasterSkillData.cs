namespace Api.My {
/// <summary>
/// A master skill as the server sends it: its number with the player's level and exp. The
/// catalogue entry (dmMasterSkillData) holds everything else.
/// </summary>
public class MasterSkillData : JsonTool.IJsonConvetable {
	public int no;
	public int level;
	public int exp;

	public MasterSkillData() {}

	/// <summary>
	/// Copies the level and exp of a held skill, so later changes to it do not show here.
	/// </summary>
	public MasterSkillData( dmMasterSkillData data )
	{
		no = data.no;
		level = data.level;
		exp = data.exp;
	}

	public bool Parse( JSONObject json )
	{
		if( !json.IsObject )	{ return JsonTool.Log( "must be object", false ); }
		if( !json.GetField( ref no, "no" ) )		{ return JsonTool.Log( "no", false ); }
		if( !json.GetField( ref level, "level" ) )	{ return JsonTool.Log( "level", false ); }
		if( !json.GetField( ref exp, "exp" ) )		{ return JsonTool.Log( "exp", false ); }
		return true;
	}

	public void Write( JsonTool.Writer writer )
	{
		writer.BeginObject();
		writer.Write( "no", no );
		writer.Write( "level", level );
		writer.Write( "exp", exp );
		writer.EndObject();
	}
}
}
