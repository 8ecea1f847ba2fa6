/// <summary>
/// Rarity of a character as used to name its list icon: the value is the rarity itself
/// (1 to dmParams.MaxRarity), e.g. Rarity3 loads "Party/charalist_rarity3".
/// </summary>
public enum RarityIconIndex
{
	Rarity1 = 1,
	Rarity2 = 2,
	Rarity3 = 3,
	Rarity4 = 4,
	Rarity5 = 5,
	Rarity6 = 6,
}
