/// <summary>
/// Skin tones numbered 0 to 10, then 12 to 16; 11 is unused.
/// </summary>
public enum SkinTone
{
	skin00,
	skin01,
	skin02,
	skin03,
	skin04,
	skin05,
	skin06,
	skin07,
	skin08,
	skin09,
	skin10,
	skin12 = 12,
	skin13,
	skin14,
	skin15,
	skin16
}
