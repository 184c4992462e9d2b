/*
 * Gives every sound an explicit number and groups related sounds into ranges with unused gaps
 * between them, so new sounds can take a free number without shifting any existing value.
 */
using UnityEngine;

/// <summary>
/// This enumerator is used to reference a specific sound without needing to 
/// hardcode names in everywhere
/// THIS LIST IS VITAL - if new sounds are added, include their enums within
/// </summary>
public enum SoundEnum
{
	/// <summary>
	/// None is 0, the default value of an unassigned SoundEnum field.
	/// </summary>
	None = 0,
	MenuSelectionClick = 1,
	ItemSelect = 2,
	ItemSelect2 = 3,
	MenuPop = 4,
	MenuSelectionClickSmall = 5,
	SelectPositive = 6,
	Trumpet = 7,
	TwoToneSelect = 8,
	UICancel = 9,
	Drumroll = 10,
	
	/// <summary>
	/// The extra drumrolls continue from Drumroll at 10, so the set runs 10 to 14 and 15 to 19 stay
	/// free.
	/// </summary>
	Drumroll2 = 11,
	Drumroll3 = 12,
	Drumroll4 = 13,
	Drumroll5 = 14,
	
	/// <summary>
	/// Reactions open a new block of ten, running 20 to 29.
	/// </summary>
	ReactionAww = 20,
	ReactionAww2 = 21,
	ReactionAww3 = 22,
	ReactionClapping = 23,
	ReactionGasp = 24,
	ReactionLaugh = 25,
	ReactionShittyYay = 26,
	ReactionSoftClap = 27,
	ReactionWoo = 28,
	ReactionWoo2 = 29,

	/// <summary>
	/// From Spring1 at 30 the numbers run without a break through StickHit at 96.
	/// </summary>
	Spring1 = 30,
	Spring2 = 31,
	Spring3 = 32,
	
	TiltRockIntro = 33,
	TiltRockOutro = 34, 
	TiltRockLoop = 35,
	
	Bounce1 = 36,
	Bounce2 = 37,
	Bounce3 = 38,
	
	RockCrumble0 = 39,
	RockCrumble1 = 40,
	RockCrumble2 = 41,
	RockCrumble3 = 42,
	
	MummySpawn = 43,
	MummyOutro = 44,
	MagicExplosion = 45,
	
	WindLoop = 46,
	
	ServoLoop = 47,
	
	PhysicalButtonOn = 48,
	PhysicalButtonOff = 49, 
	
	GasRelease = 50,

	Axe0 = 51,
	Axe1 = 52,
	Axe2 = 53,
	
	Spritz0 = 54,
	Spritz1 = 55,
	
	Splash0 = 56,

	PinballLaunch = 57,

	MetalGroan = 58,

	MotorLoop1 = 59,
	MotorLoop2 = 60,

	HelicopterLoop = 61,
	HelicopterLoop2 = 62,

	CreakingLoop = 63,
	GearsLoop = 64,
	ElectricMotorLoop = 65,

	Punch1 = 66,
	Punch2 = 67,
	Punch3 = 68,
	Punch4 = 69,
	Punch5 = 70,
	Punch6 = 71,

	Swoosh1 = 72,
	Swoosh2 = 73,
	Swoosh3 = 74,

	ShortCrumble1 = 75,
	ShortCrumble2 = 76,
	ShortCrumble3 = 77,

	WaterLoop = 78,
	WaterLoop2 = 79,

	SmallSploosh1 = 80,
	SmallSploosh2 = 81,
	SmallSploosh3 = 82,

	BigSploosh1 = 83,
	BigSploosh2 = 84,
	BigSploosh3 = 85,

	LavaLoop = 86,

	BubbleLoop = 87,

	GurgleBig1 = 88,
	GurgleBig2 = 89,
	GurgleBig3 = 90,
	GurgleBig4 = 91,

	GurgleSmall1 = 92,

	RockScrape1 = 93,
	RockScrape2 = 94,

	TornadoWind = 95,

	StickHit = 96,

	/// <summary>
	/// Grunt0 sits alone at 100; 97 to 99 and 101 to 124 are unused.
	/// </summary>
	Grunt0 = 100,

	GruntMale0 = 125,
	GruntMale1 = 126,
	GruntMale2 = 127,
	GruntMale3 = 128,

	/// <summary>
	/// From here each voice gets its own block starting on a multiple of ten, so the last digit is
	/// the variant number: BigManGrunt9 is 149 and LittleManGrunt7 is 167.
	/// </summary>
	BigLadyGrunt0 = 130,
	BigLadyGrunt1 = 131,
	BigLadyGrunt2 = 132,
	BigLadyGrunt3 = 133,
	BigLadyGrunt4 = 134,
	BigLadyGrunt5 = 135,
	BigLadyGrunt6 = 136,
	BigLadyGrunt7 = 137,
	BigLadyGrunt8 = 138,

	BigManGrunt0 = 140,
	BigManGrunt1 = 141,
	BigManGrunt2 = 142,
	BigManGrunt3 = 143,
	BigManGrunt4 = 144,
	BigManGrunt5 = 145,
	BigManGrunt6 = 146,
	BigManGrunt7 = 147,
	BigManGrunt8 = 148,
	BigManGrunt9 = 149,

	LittleLadyGrunt0 = 150,
	LittleLadyGrunt1 = 151,
	LittleLadyGrunt2 = 152,
	LittleLadyGrunt3 = 153,
	LittleLadyGrunt4 = 154,
	LittleLadyGrunt5 = 155,
	LittleLadyGrunt6 = 156,
	LittleLadyGrunt7 = 157,
	LittleLadyGrunt8 = 158,

	LittleManGrunt0 = 160,
	LittleManGrunt1 = 161,
	LittleManGrunt2 = 162,
	LittleManGrunt3 = 163,
	LittleManGrunt4 = 164,
	LittleManGrunt5 = 165,
	LittleManGrunt6 = 166,
	LittleManGrunt7 = 167,

	/// <summary>
	/// StoneHit takes 200 to 205, leaving 168 to 199 free.
	/// </summary>
	StoneHit0 = 200,
	StoneHit1 = 201,
	StoneHit2 = 202,
	StoneHit3 = 203,
	StoneHit4 = 204,
	StoneHit5 = 205,

	/// <summary>
	/// Values from 300 run without gaps up to FireShoot2 at 315.
	/// </summary>
	SineLoop100hz = 300,
	SparkleLoop = 301,
	Ting = 302,
	Fireworks = 303,

	Beep1 = 304,
	Beep2 = 305,
	Beep3 = 306,

	Star1 = 307,
	Star2 = 308,
	Star3 = 309,

	Unlock = 310,

	FireExplosion6 = 311,
	DoubleTick = 312,
	Fuse = 313,

	FireShoot1 = 314,
	FireShoot2 = 315
}
