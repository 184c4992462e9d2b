/// <summary>
/// Game phases numbered from 0; EndGame is fixed at 7, leaving 6 unused, so PracticeSelect is 8.
/// </summary>
public enum GameState
{
	None,
	Loading,
	StartGame,
	StartRound,
	InRound,
	EndRound,
	EndGame = 7,
	PracticeSelect
}
