/*
 * Loads the player's power-up bonus list as integer numbers and resolves each one to its
 * dmPowerupBonusData through the data set's Find.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Api.My {
	public class PowerupBonus : ApiBase {
		public PowerupBonus() : base() { }
		public override string endPoint { get { return "/my/powerupbonus"; } }
		public override Method method { get { return Method.Get; } }
		public override void Write(JsonTool.Writer writer) { }
		public override bool Parse( JSONObject json )
		{
			if( !json.IsObject ) {
				return false;
			}
			if( !json.HasField( "powerupbonus" ) ) {
				return false;
			}

			List<int>	list = new List<int>();
			if( !JsonTool.ParseList( json["powerupbonus"], ref list ) ) {
				return false;
			}

			dmPlayer player = dmPlayer.Instance;
			// The list is cleared before the lookups, so an unknown number returns false with only
			// the entries before it added; e.g. [1, 99] with 99 unknown leaves just the spec for
			// 1.
			player.powerupbonus.Clear();
			foreach( int no in list ) {
				dmPowerupBonusData spec = dmPowerupBonusDataSet.Get().Find( no );
				if( spec == null ) {
					return false;
				}
				player.powerupbonus.Add( spec );
			}

			return true;
		}
	}
}
