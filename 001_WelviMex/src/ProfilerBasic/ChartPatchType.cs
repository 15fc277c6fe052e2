/*
 * Three patch kinds; Normal is 0 and so the default value.
 */
namespace WelviMex.ProfilerBasic
{
	public enum ChartPatchType
	{
		Normal,
		White,
		FillWhite
	}
}
