/*
 * Scales only L linearly so that the wrapped simulator's black L (the Lab of device (0,0,0))
 * becomes 0 while 100 stays 100. With blackL=20, L=60 maps to 50, and 50 maps back to 60.
 */
using MathNet.Numerics.LinearAlgebra;

namespace WelviMex.ProfilerBasic
{
	public class BPScaleLinLSim : BPScaleSim
	{
		IColorSim originalSim;

		double blackL;

		public BPScaleLinLSim(IColorSim originalSim) : base(originalSim)
		{
			this.originalSim = originalSim;
			Vector lab = originalSim.SimulateLabAt (new Vector (3, 0));
			blackL = lab [0];

		}

		protected override Vector LabBPScaleToLab (Vector labBPScale)
		{
			Vector scaledLab = labBPScale.Clone();
			scaledLab [0] = ((100 - blackL) / 100) * labBPScale [0] + blackL;

			return scaledLab;
		}

		protected override Vector LabToLabBPScale (Vector lab)
		{
			Vector labBPScale = lab.Clone ();
			labBPScale [0] = (lab [0] - blackL) * 100 / (100 - blackL);
			return labBPScale;
		}
	}
}
