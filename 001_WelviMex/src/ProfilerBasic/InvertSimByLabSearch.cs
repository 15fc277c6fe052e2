/*
 * Searches for an RGB that gives a target Lab. Each pass maps an adjusted Lab guess through
 * LabToXyz and the sRGB matrix, simulates the result, and moves the guess by 40% of the remaining
 * Lab error. It returns the final distance once it is at most 0.1. It returns double.MaxValue
 * after 200 passes or when the averaged error exceeds 35.
 */
using MathNet.Numerics.LinearAlgebra;
using WelviMex.Basic;

namespace WelviMex.ProfilerBasic
{
    public class InvertSimByLabSearch : InvertSimBase
    {
        private IColorSim simObject;
        public InvertSimByLabSearch(IColorSim simObject)
        {
            this.simObject = simObject;
        }

        public override double FindInverse(Vector labTarget, out Vector rgb)
        {
            Vector labNow = labTarget.Clone();
            double distCur = 50;
            double startDiv = 5;
            int cntErr = 0;
            do
            {
                Vector xyz = simObject.LabCalc.LabToXyz(labNow * 0.9); //90%?
                rgb = ColorCalc.XyzToSrgb(xyz);
                HeMe.Bound(rgb, 0.0, 1.0);
                Vector labFw = simObject.SimulateLabAt(rgb);
                distCur = (labTarget - labFw).Norm();
                // Starting at 5, one distance of 70 gives 37.5 and stops the search.
                startDiv = (startDiv + distCur) / 2;
                cntErr++;
                if (cntErr > 200 || startDiv > 35)
                {
                    return double.MaxValue;
                }
                labNow = labNow + (labTarget - labFw)*0.4; //SAMLL enough to avoid oszillation?
            }
            while (distCur > 0.1);
            return distCur;
        }
    }
}
