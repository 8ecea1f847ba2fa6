/*
 * Holds one Inspector-assigned sprite per division. GetIcon returns the sprite for a DivisionType,
 * and null for any value outside the six cases.
 */
using UnityEngine;

public class dmDivisionIconResource : MonoBehaviour {

	public Sprite Void;
	public Sprite Light;
	public Sprite Dark;
	public Sprite Fire;
	public Sprite Water;
	public Sprite Earth;

	public Sprite GetIcon(dmElementData.DivisionType division) {
		switch (division) {
		case dmElementData.DivisionType.Void:
			return Void;
		case dmElementData.DivisionType.Light:
			return Light;
		case dmElementData.DivisionType.Dark:
			return Dark;
		case dmElementData.DivisionType.Fire:
			return Fire;
		case dmElementData.DivisionType.Water:
			return Water;
		case dmElementData.DivisionType.Earth:
			return Earth;
		default:
			return null;
		}
	}
}
