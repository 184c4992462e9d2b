/// <summary>
/// Three modes numbered 0 to 2, with none as the default.
/// </summary>
public enum PusherKillMode
{
	none, 
	sitOnGround,
	floaty
}
