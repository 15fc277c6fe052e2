/*
 * Read-only view of one patch: printed RGB, measured RGB and patch kind.
 */
using MathNet.Numerics.LinearAlgebra;

namespace WelviMex.ProfilerBasic
{
	public interface IChartPatchRead 
	{
		Vector PrintRGB { get; }
		Vector MeasureRGB { get; }
		ChartPatchType PatchType { get; }
	}
}
