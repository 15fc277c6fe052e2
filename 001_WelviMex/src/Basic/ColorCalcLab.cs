/*
 * Converts between CIE XYZ and L*a*b* relative to the reference white in xyzNorm, which XyzNorm
 * can replace between calls. Each XYZ component is divided by the matching white component before
 * linpow. LabToXyz runs the same steps backwards with linpowInv.
 */
using System;
using MathNet.Numerics.LinearAlgebra;

namespace WelviMex.Basic
{
    [Serializable]
    public class ColorCalcLab
    {
        private Vector xyzNorm;

        public ColorCalcLab(Vector xyzNorm)
        {
            this.xyzNorm = xyzNorm;
        }

        /// <summary>
        /// e ≈ 0.008856 is (6/29)^3 and k ≈ 903.3. At p = e the linear branch gives (8+16)/116 =
        /// 6/29, which matches the cube root, so linpow is continuous, and linpowInv switches at
        /// that same 6/29.
        /// </summary>
        private const double e = 216.0 / 24389.0;
        private const double k = 24389.0 / 27.0;

        public Vector XyzToLab(Vector xyz)
        {
            Vector lab = new Vector(3);
            double fy = linpow(xyz[1] / xyzNorm[1]);
            // A color equal to the white gives ratios of 1, so L = 100 and a = b = 0.
            lab[0] = 116.0 * fy - 16.0;
            lab[1] = 500.0 * (linpow(xyz[0] / xyzNorm[0]) - fy);
            lab[2] = 200.0 * (fy - linpow(xyz[2] / xyzNorm[2]));
            return lab;
        }

        public Vector LabToXyz(Vector lab)
        {
            Vector xyz = new Vector(3);
            double fy = (lab[0] + 16.0) / 116.0;
            xyz[0] = linpowInv(lab[1] / 500.0 + fy) * xyzNorm[0];
            xyz[1] = linpowInv(fy) * xyzNorm[1];
            xyz[2] = linpowInv(fy - lab[2] / 200.0) * xyzNorm[2];
            return xyz;
        }

        public Vector XyzNorm
        {
            get { return xyzNorm; }
            set { xyzNorm = value; }
        }

        private double linpow(double p)
        {
            if (p < e)
            {
                return (k * p + 16.0) / 116.0;
            }
            else
            {
                return Math.Pow(p, 1.0 / 3.0);
            }
        }
        private double linpowInv(double r)
        {
            if (r < 6.0 / 29.0)
            {
                return (r * 116.0 - 16.0) * 1.0 / k;
            }
            else
            {
                return Math.Pow(r, 3.0);
            }
        }
    }
}
