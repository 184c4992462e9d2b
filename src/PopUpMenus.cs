/// <summary>
/// Different pop-up UI screens that can be loaded
/// </summary>
public enum PopUpMenus
{
	/// <summary>
	/// As the first member this is zero and the default; reordering renumbers the rest.
	/// </summary>
	confirmation,
	confirmLevelSelect,
	addPlayer,
	textEntry,
	genericTextEntry,
}
