/*
 * Simulates an sRGB device: device values in 0..1 go to XYZ, which also serves as the native
 * space, and Lab is computed from that XYZ against a D65 white. The black point is the Lab of RGB
 * (0,0,0).
 */
using MathNet.Numerics.LinearAlgebra;

namespace WelviMex.ProfilerBasic
{
	public class SrgbSim : IColorSim
	{
		Basic.ColorCalcLab labCalc;

		public SrgbSim()
		{
			labCalc = new Basic.ColorCalcLab (
				new Basic.WhitePoint (Basic.WhitePoint.WPType.D65White).Xyz);
		}

		public Basic.ColorCalcLab LabCalc {
			get {
				return this.labCalc;
			}
		}

		public Vector LabToNative (Vector lab)
		{
			return LabCalc.LabToXyz (lab);
		}

		public Vector NativeToLab (Vector native)
		{
			return LabCalc.XyzToLab (native);
		}

		public Vector SimulateLabAt (Vector rgb01)
		{
			return NativeToLab (SimulateNativeAt (rgb01));
		}

		public Vector SimulateNativeAt (Vector rgb01)
		{
			return SimulateXYZAt (rgb01);
		}

		public Vector SimulateXYZAt (Vector rgb01)
		{
			return Basic.ColorCalc.SrgbToXYZ (rgb01);
		}

		public Vector FindBlackPointLAB ()
		{
			return SimulateLabAt (new Vector (3));
		}

	}
}
