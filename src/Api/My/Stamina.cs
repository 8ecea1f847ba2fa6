/*
 * Fetches stamina with a GET and places the parsed dmStamina object on the shared player.
 */
using UnityEngine;
namespace Api.My {
public class Stamina : ApiBase {
	public Stamina() : base() { }
	public override string endPoint { get { return "/my/stamina"; } }
	public override Method method { get { return Method.Get; } }
	public override bool Parse( JSONObject json )
	{
		// The whole reply goes to dmStamina.Parse without unwrapping, while Write nests the value
		// under a "stamina" key.
		if( stamina_.Parse( json ) ) {
			dmPlayer.Instance.stamina = stamina_;
			return true;
		}
		return false;
	}

	[SerializeField] dmStamina stamina_ = new dmStamina();

	public override void Write( JsonTool.Writer writer )
	{
		writer.BeginObject();
		writer.Write( "stamina", stamina_ );
		writer.EndObject();
	}
}

}
