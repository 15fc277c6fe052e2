/*
 * Pairs a read-only patch view with its corner points and a view polygon; all three references are
 * set only in the constructor and exposed through getters.
 */
using MathNet.Numerics.LinearAlgebra;


namespace WelviMex.ProfilerBasic
{
    public class ChartPatchLayoutInfo
    {
        Vector[] corners;
        Vector[] viewPoly;
        IChartPatchRead colorEtc;
        public ChartPatchLayoutInfo(IChartPatchRead patch, Vector[] corners, Vector[] viewPoly)
        {
            colorEtc = patch;
            this.corners = corners;
            this.viewPoly = viewPoly;
        }

        public Vector[] Corners
        {
            get { return corners; }
        }

        public Vector[] ViewPoly
        {
            get { return viewPoly; }
        }

        public IChartPatchRead ColorEtc
        {
            get { return colorEtc; }
        }



    }
}
