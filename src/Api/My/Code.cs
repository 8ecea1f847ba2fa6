using UnityEngine;

namespace Api.My {
/// <summary>
/// Asks the server to mail the account-transfer code to an address ({"mailaddr":...}); the code
/// is later used with Auth.Succeed. The outcome is the reply's status, which the dialog shows, so
/// a failure here does not go back to the title.
/// </summary>
public class Code : ApiBase {
	string mailaddr_;

	public Code( string mailaddr ) : base()
	{
		mailaddr_ = mailaddr;
		SetPostData( this );
	}
	public override string endPoint { get { return "/my/code"; } }
	public override Method method { get { return Method.Post; } }
	public override bool fatalApi { get { return false; } }

	public override bool Parse( JSONObject json )
	{
		return json.IsObject;
	}

	public override void Write( JsonTool.Writer writer )
	{
		writer.BeginObject();
		writer.Write( "mailaddr", mailaddr_ );
		writer.EndObject();
	}
}
}
