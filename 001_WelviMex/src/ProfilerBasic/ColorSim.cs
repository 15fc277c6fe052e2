using System;
using System.Text;
using MathNet.Numerics.LinearAlgebra;
using WelviMex.Basic;

namespace WelviMex.ProfilerBasic
{
    /// <summary>
    /// This interpolation class interpolates a small RGB input color lut and extrapolates them to XYZ with absolute scaling.
    /// It contains a CIE LAB engine based on XYZ with paramerized white and supports a black offset correction in XYZ and LAB.
    /// PLease note:  In LAB color space some form of chromatic abberation can not be avoided.  'Out of gamut handling' (aka content mapping)  is a history of commercial product color engine characteristics, it is firmware, not physics, so commercials products usually dont disclose or describe such devices within LUT or segmented color spaces which this is, because it is available, but need not to be used.
    /// Even for 'highest grey' masking (aka UCR) color engine protects bright saturated colors.
    /// This color engine has either illuminant based white scaling or reflecting media alike white scaling, i.e. this works in XYZ space first which can not be represented by any monitor yet.
    /// So have no iilusion about tgat :-) this is a bit like a perfect chameleon with an error tolerance of 2 mm in position and direction. 
    /// 
    /// Nevertheless, inputs are sRGB and display is sRGB.  Profiling, re DeltaE matchin is not enabled or finalized.
    /// </summary>
    [Serializable()]
    public class ColorSim : EdlObject, IColorSim
    {
        ColorCalibration colorCali;
        WelviMex.Basic.ColorCalcLab labCalc;

        /// <summary>
        /// Constructor based on colors and white. more advanced methods are profiling.
        /// </summary>
        /// <param name="colorCali"></param>
        public ColorSim(ColorCalibration colorCali)
        {
            this.colorCali = colorCali;
            // The Lab white is the simulated XYZ of RGB (1,1,1), so Lab is relative to the
            // device's own white.
            this.labCalc = new WelviMex.Basic.ColorCalcLab( SimulateXYZAt( new Vector(3, 1.0 )));
        }

        public ColorSim(ColorCalibration colorCali, WelviMex.Basic.WhitePoint whitePoint)
        {
            this.colorCali = colorCali;
            this.labCalc = new WelviMex.Basic.ColorCalcLab(whitePoint.Xyz);
        }
        
        public Vector SimulateXYZAt( Vector rgb01)
        {
            return SimulateNativeAt(rgb01);
        }

        public Vector SimulateLabAt(Vector rgb01)
        {
            Vector xyz = new Vector(3);
            xyz = SimulateXYZAt(rgb01);
            return LabCalc.XyzToLab(xyz);
        }

        public Vector SimulateNativeAt(Vector rgb01)
        {
            if (colorCali.Mdim != null)
                return colorCali.Mdim.CalcInterpol(rgb01);
            else
                // NULL mit 0 vorbelegen
                return new Vector(3);
        }

        public Vector LabToNative(Vector lab)
        {
            return LabCalc.LabToXyz(lab);
        }

        public Vector NativeToLab(Vector native)
        {
            return LabCalc.XyzToLab(native);
        }

        public Vector FindBlackPointLAB()
        {
            if (Basic.MySettings.bBlackPointRGBZero)
                return SimulateLabAt(new Vector(3));            // using a 'fake' rgb 0,0,0 Lab calculation instead of using min lims differs much, especially at Lab:Bp * 10000 or more
            else
                return NativeToLab(colorCali.BlackPoint);
        }

        public WelviMex.Basic.ColorCalcLab LabCalc { get { return labCalc; } }

        #region forDebugging

        /// <summary>
        /// ColorRange can identify monochromatic linear, i.e. degenerated parametrization of parameter space or with jacobi, _Mdim.adjoint
        /// This can help to find problems.
        /// I.e. the contained profiles work as well, but unused parts of profiling space can lead to degenerations for unused colors.
        /// Neverthesless, colors should be detected instantly. Unused colors or dark colors are exceptions.
        /// </summary>
        public bool CheckDegenTetraeder(StringBuilder sDegenTetra, StringBuilder sAllGridCells, StringBuilder sAbstract)
        {
            // This always returns true; the result is carried in the string builders.
            bool anyDegen = true;
            int[] nIndex = new int[3];
            int maxLevel = colorCali.Mdim.CountPerDim - 1;
	        int tetraCnt = 0;
            int cellCnt = 0;
	        // for each grid of cmf
	        do
	        {
		        double vol;
                string printStr;
                colorCali.Mdim.VolumeOfGridCell(nIndex, sDegenTetra, out vol, out printStr, ref tetraCnt);
                sAllGridCells.AppendLine(printStr);
                // Each grid cell is counted as 6 tetrahedra, so the ratio is degenerate tetrahedra
                // over all of them.
                cellCnt += 6;
	        } while( WelviMex.Basic.MultiDim.IncrementIndex(nIndex, 0, maxLevel));
            sAbstract.AppendFormat(Basic.Properties.Resources.PartOfDegenTetra, (double)tetraCnt / (double)cellCnt);

	        return anyDegen;
        }
        /// <summary>
        /// this shows that the space is divides correctly linear.
        /// </summary>
        public void CheckForLinearity(StringBuilder sbRGBCMYKLines)
        {
            colorCali.Mdim.GetRGBCMYKLines(sbRGBCMYKLines);
        }

        public void CheckForLinearity(int r, int g, int b, StringBuilder sbRGBPlanes)
        {
            colorCali.Mdim.GetRGBPlanes(r, g, b, sbRGBPlanes);
        }

        public int CheckForLinearity()
        {
            return colorCali.Mdim.CountPerDim;
        }
        #endregion
    }      // end of class Engine
}
