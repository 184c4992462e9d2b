/// <summary>
/// Names the camera modes; None is first, so it takes value 0.
/// </summary>
public enum GameCameraMode
{
	None,
	InRoundMain,
	InRoundNearTarget,
	EndRound,
	EndGame,
	InRoundEnter
}
