using MathNet.Numerics.LinearAlgebra;
using WelviMex.Basic;

namespace WelviMex.ProfilerBasic {
	/// <summary>
	/// Device colour model. Simulate methods take 0..1 input but SimulateLabAt returns 0..100, so
	/// scale its results before passing them on; native vectors hold one channel for monochrome and
	/// three for colour.
	/// </summary>
	public interface IColorSim {

		/// <summary>Get a reference to the LabCalc instance</summary>
		ColorCalcLab LabCalc { get; }

		/// <summary>return a vector with 1 value for monochrome, 3 for color</summary>
		Vector LabToNative(Vector lab);

		/// <summary>return a vector with 1 value for monochrome, 3 for color</summary>
		Vector NativeToLab(Vector native);

		/// <summary>Pass in a vector 0..1, we return a vector 0..100</summary>
		Vector SimulateLabAt(Vector rgb01);

		/// <summary>Pass in a vector 0..1, we return a vector 0..1 </summary>
		Vector SimulateNativeAt(Vector rgb01);

		/// <summary>Pass in a vector 0..1, we return a vector 0..1 </summary>
		Vector SimulateXYZAt(Vector rgb01);

		/// <summary>Look for the lowest point in profile; this may not be at a phyically realizable black-point </summary>
		Vector FindBlackPointLAB();
	}
}
