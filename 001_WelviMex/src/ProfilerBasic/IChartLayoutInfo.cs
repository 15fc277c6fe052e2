/*
 * Yields a layout entry for every chart patch at the given relative size.
 */
using System.Collections.Generic;

namespace WelviMex.ProfilerBasic
{
	public interface IChartLayoutInfo
	{
		IEnumerable<ChartPatchLayoutInfo> AllPatchesLayout(double relSize);
	}
}
