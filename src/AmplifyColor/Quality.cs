/*
 * Declares two quality levels: Mobile is zero, which is the enum's default value, and Standard is
 * one.
 */
namespace AmplifyColor
{
	public enum Quality
	{
		Mobile = 0,
		Standard = 1
	}
}
