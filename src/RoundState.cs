/*
 * Round phases whose numbers match the same-named GameState values, 3 to 5.
 */
using UnityEngine;

public enum RoundState
{
	None,
	StartRound = 3,
	InRound = 4,
	EndRound = 5,
}
