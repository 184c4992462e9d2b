using UnityEngine;

/// <summary>
/// an enum list of levels
/// </summary>
public enum LevelNames
{
	Stonehenge,
	Bayon,
	Aqueduct,
	EasterIsland,
	Colosseum,
	GizaPyramid,
	GreatWall,
}
