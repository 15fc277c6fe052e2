/*
 * Scales in XYZ relative to a (1,1,1) white: each component x becomes (x - Yb)/(1 - Yb), where Yb
 * is the Y of the wrapped simulator's black point. With Yb=0.2, 0.6 maps to 0.5.
 */
using MathNet.Numerics.LinearAlgebra;

namespace WelviMex.ProfilerBasic
{
	public class BPScaleLinXYZSim : BPScaleSim
	{
		Basic.ColorCalcLab labCalc111 = new Basic.ColorCalcLab (new Vector (3, 1));

		double dBlackY;
		IColorSim originalSim;

		public BPScaleLinXYZSim(IColorSim originalSim) : base(originalSim)
		{
			this.originalSim = originalSim;
			dBlackY = labCalc111.LabToXyz(originalSim.FindBlackPointLAB())[1];
			// A black Y of 1 is replaced by 0.99 to keep 1 - dBlackY nonzero.
			if (dBlackY == 1) {
				dBlackY = 0.99;
			}
		}

		protected override Vector LabBPScaleToLab (Vector labBPScale)
		{
			Vector scaledXYZ = labCalc111.LabToXyz (labBPScale);
			scaledXYZ.ScaleInplace (1 - dBlackY);
			scaledXYZ.AddInplace (dBlackY);
			return labCalc111.XyzToLab (scaledXYZ);
		}

		protected override Vector LabToLabBPScale (Vector lab)
		{
			Vector labBPScale = labCalc111.LabToXyz (lab);
			labBPScale.AddInplace (-dBlackY);
			labBPScale.ScaleInplace (1 / (1 - dBlackY));
			return labCalc111.XyzToLab (labBPScale);
		}

	}
}
