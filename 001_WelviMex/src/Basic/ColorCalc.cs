using System;
using MathNet.Numerics.LinearAlgebra;

namespace WelviMex.Basic
{
    [Serializable]
    public class WhitePoint
    {
        private Vector xyz;
        /// <summary>
        /// Rows are the XYZ of the D50 and D65 whites with Y scaled to 1, indexed in WPType order.
        /// </summary>
        private double[][] whitePointsXyz = new double[][] {
            new double[] { 0.96422,1.0,0.82521},
            new double[] { 0.95047, 1.0, 1.08883 }
        };
            
        public enum WPType { D50White, D65White };

        public WhitePoint(WPType wpType)
        {
            // Any value other than the two listed leaves xyz null.
            switch (wpType)
            {
                case WPType.D50White:
                    xyz = new Vector(whitePointsXyz[0]);
                    break;
                case WPType.D65White:
                    xyz = new Vector(whitePointsXyz[1]);
                    break;
            }
        }

        public WhitePoint(Vector xyzUserDef)
        {
            this.xyz = xyzUserDef;
        }

        public Vector Xyz
        {
            get { return xyz; }
        }
    }
    public class ColorCalc
    {
        /// <summary>
        /// Its Y row sums to about 1, so sRGB white (1,1,1) gives Y near 1.0.
        /// </summary>
        private static Matrix mSrgbToXyzD50 = new Matrix(new double[][]
            {
                new double[] { 0.43607, 0.38515, 0.14307},
                new double[] { 0.22249, 0.71687, 0.06061},
                new double[] { 0.01392, 0.09708, 0.7141}
            }); 
        private static Matrix mXyzD50ToSrgb = new Matrix(new double[][]
            {
                new double[] { 3.134096, -1.617400, -0.490638},
                new double[] { -0.978793, 1.916295, 0.033454},
                new double[] { 0.071971, -0.228987, 1.405380}
                                      
            }); //srgb.icc
        private static double[] d50Divd65 = new double[] { 1.015, 1.000, 0.758 };
        private static double[] d65Divd50 = new double[] { 0.985, 1.000, 1.319 };

        public static Vector SrgbToXYZ(Vector sRgb)
        {
            Vector linear = new Vector(3);
            for (int iRGB = 0; iRGB < 3;iRGB++ )
            {
                linear[iRGB] = fGamToLin(sRgb[iRGB]); //-> linear
            }
            return HeMe.MultiplyV(mSrgbToXyzD50, linear);
        }

        public static Vector XyzToSrgb(Vector xyz)
        {
            Vector linear = xyz.Clone();
            Vector ret = HeMe.MultiplyV(mXyzD50ToSrgb, linear);
            for (int iRGB = 0; iRGB < 3; iRGB++)
            {
                // Results are not clamped, so out-of-gamut XYZ can give channels below 0 or above
                // 1. Negative values take the linear branch of fLinToGam and never reach Math.Pow.
                ret[iRGB] = fLinToGam(ret[iRGB]);
            }
            return ret;
        }

        private static double fLinToGam(double d)
        {
            if (d <= 0.00304)
            {
                return d * 12.92;
            }
            else
            {
                return Math.Pow(d, 1.0 / 2.4) * 1.055 - 0.055;
            }
        }

        /// <summary>
        /// Example: 0.5 gives ((0.5+0.055)/1.055)^2.4 ≈ 0.214, and fLinToGam(0.214) returns about
        /// 0.5.
        /// </summary>
        private static double fGamToLin(double d)
        {
            if (d <= 0.03928)
            {
                return d / 12.92;
            }
            else
            {
                return Math.Pow((d + 0.055) / 1.055, 2.4);
            }
        }
    }
}
