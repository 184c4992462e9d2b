/// <summary>
/// Fifteen colors numbered 1 to 15; no member has value 0.
/// </summary>
public enum TeamColor
{
	Red = 1,
	Orange = 2,
	Yellow = 3,
	Lime = 4,
	Green = 5,
	DarkGreen = 6,
	Teal = 7,
	LightBlue = 8,
	Blue = 9,
	Purple = 10,
	Black = 11,
	Gray = 12,
	White = 13,
	Brown = 14,
	DarkBrown = 15
}
