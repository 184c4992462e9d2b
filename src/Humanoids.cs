/// <summary>
/// Four body types, numbered 0 to 3 in declared order.
/// </summary>
public enum Humanoids
{
	BigMan,
	LittleMan,
	LittleLady,
	BigLady
}
