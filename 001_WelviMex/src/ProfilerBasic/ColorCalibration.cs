using System;
using System.Collections;
using MathNet.Numerics.LinearAlgebra;
using WelviMex.Basic;

namespace WelviMex.ProfilerBasic
{
    /// <summary>
    /// Base class for color multi index regularized color transformation.
    /// This is an encapsulation of the colymp color engine.
    /// 
    /// This colymp color engine is an emulation of human color vision as a processing chain: 
    /// Paper/Media-> Light source  -> Modell for camera. It calculates with XYZ space as inut and output.
    /// and sRGB or CIE LAB space as Display or working space.
    /// 
    /// Applications: profiling of sRGB monitors or other output media, local variable color transformations for image enhancement.
    /// 
    /// Warnings: it is not for real color profiling.
    /// Do not use this as a reference in color profiling, though it may give brilliant colors.
    /// It has no spectral observer compensation, therefore extrapolation in XYZ can become negative which implys L* > 100 or negative saturation.
    /// </summary>
    [Serializable()]
    public class ColorCalibration : EdlObject
    {
        // Data
        ArrayList[] multiMeasurements;            // used during measurement only
        
        MultiDim mdim;
        bool bMdimValid = false;
        Vector blackPoint;

        public ColorCalibration(int inputDim, int countPerDim)
        {
            mdim = new MultiDim(inputDim, countPerDim);
            // Each LUT cell keeps its own list of XYZ samples so that repeated patches in one cell
            // can be averaged.
            multiMeasurements = new ArrayList[mdim.Lut.Length];
            for (int i = 0; i < multiMeasurements.Length; i++)
            {
                multiMeasurements[i] = new ArrayList();
            }
        }

        public void ExtractFromChart(EdlChart chart)
        {
            foreach (IChartPatchRead item in chart.AllPatchesMeasurement())
            {
                SetCalibrationValue( item.PrintRGB, item.MeasureRGB );
            }
        }

        /// <param name="rgbPrinted01">PrintValues are sRGB [0,1]</param>
        /// <param name="rgbMeasure01">Measured Values are supposed to be also [0,1], but unlimited, can contain minus or plus</param>
        /// 
        public void SetCalibrationValue(Vector rgbPrinted01, Vector rgbMeasure01)
        {
            int[] quantized = mdim.QuantizeToGridRound(rgbPrinted01);
            multiMeasurements[mdim.CalcLinIndex(quantized)].Add(ColorCalc.SrgbToXYZ(rgbMeasure01));
            bMdimValid = false;      // have the Mdim become invalid during measurement of new fields.
            // The black point starts at Y = 1 so that any darker cell average will replace it in
            // FinalizeMeasurement.
            blackPoint = new Vector(3, 1);
        }

        private void FinalizeMeasurement()
        {
            for (int i = 0; i < multiMeasurements.Length; i++)
            {
                // Every LUT cell needs at least one measurement; an empty list throws here.
                Vector valSum = (multiMeasurements[i][0] as Vector);
                int nValSum = 1;
                for (int j = 1; j < multiMeasurements[i].Count; j++)
                {
                    valSum += (multiMeasurements[i][j] as Vector);
                    nValSum++;
                }

                if (nValSum > 1)
                {
                    valSum.ScaleInplace(1.0 / nValSum);
                }

                mdim[i] = valSum;
                // The black point is the averaged cell with the lowest Y, taken over the whole
                // LUT.
                if (valSum[1] < blackPoint[1])
                    HeMe.SetInPlace(blackPoint, valSum);
            }
            bMdimValid = true;
        }

        /// <summary>
        /// This multiindex binning map is not Y or XYZ profile potential asymmetric.
        /// </summary>
        public MultiDim Mdim
        {
            get
            {
                // The LUT is rebuilt lazily after every new calibration value, on first access.
                if( bMdimValid == false)
                    FinalizeMeasurement();
                return mdim;
            }
        }


        /// <summary>
        /// don't exclude values because of they are black, some display values e.g. amber produce neg Z values
        /// and shift those values relatively to reference values too far.
        /// </summary>
        public Vector BlackPoint
        {
            get
            {
                if (bMdimValid == false)
                    FinalizeMeasurement();
                return blackPoint;
            }
        }

    }    // end of class

}         // end of namespace
