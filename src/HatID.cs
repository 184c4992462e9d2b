/// <summary>
/// This enumerator is used to assign an ID to each hat.
/// The number number is the hats' for saving/loading them to save data
/// when changing a hat ID, refrain from reusing the previously used ID number.
/// </summary>
public enum HatID
{
	NullHat = 0,

	laurel = 1,
	nefertiti = 2,
	pharaoh = 3,
	headband = 4,
	mask = 5,
	military = 6,
	minotaur = 7,
	rapanui = 8,
	rapanui_mask = 9,
	royalHat = 10,
	skull = 11,
	wings = 12,

	laurelGolden = 13,
	nefertitiGolden = 14,
	pharaohGolden = 15,
	headbandGolden = 16,
	maskGolden = 17,
	militaryGolden = 18,
	minotaurGolden = 19,
	rapanuiGolden = 20,
	rapanui_maskGolden = 21,
	royalHatGolden = 22,
	skullGolden = 23,
	wingsGolden = 24,

	crown = 30,

	wizardHat = 40,
	deerAntlers = 41,
	hedjet = 42,
	moaiHat = 43,
	neptunesCrown = 44,
	pilos = 45,
	roseCrown = 46,
	alienMask = 47,

	archersHaircut = 50,
	bambooHat = 60,
	bambooHatGold = 61,
	wizardHatGold = 62,
}
