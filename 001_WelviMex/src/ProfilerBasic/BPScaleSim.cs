/*
 * Base for simulators that re-express another simulator's Lab in a black-point-scaled Lab. Lab
 * outputs of the wrapped simulator pass through LabToLabBPScale, and Lab inputs pass through
 * LabBPScaleToLab first, while native and XYZ calls are forwarded unchanged. Subclasses supply
 * both mappings, which need to be inverses for LabToNative and NativeToLab to round-trip.
 */
using MathNet.Numerics.LinearAlgebra;

namespace WelviMex.ProfilerBasic
{
	public abstract class BPScaleSim : IColorSim
	{
		IColorSim originalSim;

		public BPScaleSim(IColorSim originalSim)
		{
			this.originalSim = originalSim;
		}

		#region IColorSim implementation

		protected abstract Vector LabBPScaleToLab (Vector labBPScale);

		protected abstract Vector LabToLabBPScale (Vector lab);

		public Basic.ColorCalcLab LabCalc {
			get {
				return this.originalSim.LabCalc;
			}
		}

		public Vector LabToNative (Vector lab)
		{
			return originalSim.LabToNative (LabBPScaleToLab (lab));
		}

		public Vector NativeToLab (Vector native)
		{
			return LabToLabBPScale (originalSim.NativeToLab (native));
		}

		public Vector SimulateLabAt (Vector rgb01)
		{
			return LabToLabBPScale (originalSim.SimulateLabAt (rgb01));
		}

		public Vector SimulateNativeAt (Vector rgb01)
		{
			return originalSim.SimulateNativeAt (rgb01);
		}

		public Vector SimulateXYZAt (Vector rgb01)
		{
			return originalSim.SimulateXYZAt (rgb01);
		}

		public Vector FindBlackPointLAB ()
		{
			return LabToLabBPScale (originalSim.FindBlackPointLAB ());
		}

		#endregion
	}
}
