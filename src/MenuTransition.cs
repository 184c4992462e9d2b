/// <summary>
/// Used to setup which menu transition is used in the FullScreenMenuManager
/// </summary>
public enum MenuTransition
{
	stack,
	slide,
	none
}
