using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using WelviMex.Basic;

namespace WelviMex.ProfilerBasic
{
    /// <summary>
    /// This class separates colors into inksC'MY'K in RGB color space.
    /// Definition of CMYK color space can vary a lot.
    /// There are minimum requirements: White should be responsible for highest lightness within the gamut.
    /// All values are within [0.. 1] and defined with additive monitor colors.
    /// </summary>
    public class ColorSeparator
    {
        enum SeparMethod { eCMY, eUCRMax, eUCAMax, eK_CMYNeugeb, eK_CMYNeugebUCA, eK_CMYNeugebUCA166, eExtremqqUCAqq };
        static SeparMethod separMeth = SeparMethod.eK_CMYNeugebUCA166;        // one Black color instead of three colors finally extra quadratic, saturation boost

        const double d001 = .001;           // avoid devide by zero
        const double satX = .1;             // threshold towards black, saturation useless below this

        static double maxInkSum = 2.8;   // highest sum of the inks, the rest stays unfilled
        /// <summary>
        /// The composite black used to fill unused ink is weighted toward cyan: 1, .66, .66, which
        /// sums to 2.32.
        /// </summary>
        static Vector cmyBlack = HeMe.NewVect3(1, .66, .66);
        static double cmyBlackSum = cmyBlack.Sum();

        /// <summary>
        /// additive colors to up to three subtractive colors
        /// </summary>
        public static Vector CalcCMYK(Vector rgb)
        {
            // value of inks instead of printed monitor colors
            Vector ink = new Vector(3, 1);      // CMYK k is not contained in this but implicitly contained
            ink[0] = 1 - rgb[0];
            ink[1] = 1 - rgb[1];
            ink[2] = 1 - rgb[2];

            // CMYK separation
            double min = ink.Min();
            double max = ink.Max();
            // compl is 0 for grays and up to 1 for fully saturated colours.
            double compl = max - min;       // only this value is charged with ink costs. compl is low for well saturated colors and high for pastell colors and gray

            // U is the black amount, min times max of the inks; a gray at ink .5 gives U = .25,
            // and a pure primary gives 0.
            double U = min * max;       // ink price => for pastell colors the price for compl is high because U is low => compl eats up U costs.
            
            Vector CMYK = new Vector(4);
            
            // this only defines a sceleton, a frame. Even with white fixed (0,0,0,0), the gamut is definied by extrem well saturated points
            // these are usually the peak point of any h slice and the respective edge extremums
            // so the above template extends beyond sRGBs tetraeder, because it uses remaining RGB_device for saturated colors with unrealisable wavelengths  which may become installed within respective printing device.
            // therefore the overall black is too dark, but realistic - the saturation seems fabulous e.g. strong green.
            //
            // for the other extremes, white + 3 perfect saturated colors gives out 8 configuration, 2^3
            // so if 3 sep methods exist they span the subtractive color 3d space 
            // white dgree of freedom should be seperate, the latter depend on white. Keep it simple: white fixed.

            Vector t = ink.Clone();
            // The minimum is removed from each ink to keep only its chromatic part; pure gray
            // becomes all zeros.
            t -= min;       // clone necessary, otherwise ink itslef will be modified.
            switch (separMeth)
            {
                case SeparMethod.eCMY:
                    HeMe.SetInPlace(CMYK, ink);
                    break;
                case SeparMethod.eUCRMax:
                    CMYK[3] = U;
                    HeMe.SetInPlace(CMYK, t);
                    break;

                case SeparMethod.eUCAMax:
	                Vector minVector = new Vector(3, min * (maxInkSum - 1.0) / 3);
                    CMYK[3] = U;
	                HeMe.SetInPlace(CMYK, minVector);
                    break;

                case SeparMethod.eK_CMYNeugeb:
                    CMYK[3] = U;
                    Vector neutrals = new Vector(3);
                    for (int i = 0; i < 3; i++)
                    {
                        // d001 keeps the denominator above zero when U reaches 1, as it does for
                        // full black.
                        neutrals[i] = (ink[i] - U) / (1.0 - U + d001);
                    }
                    double neutralsSum = neutrals.Sum();
                    if (neutralsSum > maxInkSum - U)
                        neutrals.ScaleInplace((maxInkSum - U) / neutralsSum);

                    HeMe.SetInPlace(CMYK, neutrals);
                    break;

                case SeparMethod.eK_CMYNeugebUCA:
                {
                    CMYK[3] = U;
                    // UL times satL is near 1 only for dark, unsaturated colours, so the rest-ink
                    // fill affects deep grays and leaves saturated colours almost unchanged.
                    double UL = U * U * U * U *U * U * U * U;       // the 8th power
                    double satL = (1 - compl) * (1 - compl);
                    satL = satL * satL * satL * satL;       // arbitrarily power of 4
                    Vector neutralsPlus = new Vector(3);
                    for (int i = 0; i < 3; i++)
                    {
                        neutralsPlus[i] = (ink[i] - U) / (1.0 - U + d001);
                    }
           
                    double inksSum = neutralsPlus.Sum();
                    if (inksSum > maxInkSum - U)
                        neutralsPlus.ScaleInplace((maxInkSum - U) / inksSum);

                    neutralsPlus.ScaleInplace(1 - UL * satL);
                    // second, addition for usage of rest inks when there are still some unused color locks left
                    // avg black = (max + min + U) * 2/3,
                    // this base is the sep black for classic sep
                    double col = U * (maxInkSum - 1.0) / 3.0;
                    neutralsPlus.AddInplace(UL * satL * col);

                    HeMe.SetInPlace(CMYK, neutralsPlus);
                    break;
                }
                case SeparMethod.eK_CMYNeugebUCA166:
                {
                    CMYK[3] = U;
                    double UL = U * U * U * U *U * U * U * U;               // the 8th power
                    double satL = (1 - compl) * (1 - compl);
                    satL = satL * satL * satL * satL;       // arbitrarily power of 4
                    Vector neutralsPlus = new Vector(3);
                    for (int i = 0; i < 3; i++)
                    {
                        neutralsPlus[i] = (ink[i] - U) / (1.0 - U + d001);
                    }
           
                    double inksSum = neutralsPlus.Sum();
                    // The CMY total is capped at maxInkSum minus the black already used; for U =
                    // .5 the cap is 2.3.
                    if (inksSum > maxInkSum - U)
                        neutralsPlus.ScaleInplace((maxInkSum - U) / inksSum);

                    neutralsPlus.ScaleInplace(1 - UL * satL);
                    // second, addition for usage of rest inks when there are still some unused color locks left
                    // avg black = (max + min + U) * 2/3,
                    // this base is the sep black for classic sep
                    double col = U * Math.Min(1.0, (maxInkSum - U) / cmyBlackSum);
                    neutralsPlus.AddInplace(UL * satL * col * cmyBlack);

                    HeMe.SetInPlace(CMYK, neutralsPlus);

                    break;
                }

                case SeparMethod.eExtremqqUCAqq:
                    CMYK[3] = U;
                    double Un = max * max * max * max;		// 4th power
                    Vector minFree = t * max / (compl + d001);      // compl through min filtered saturation, to remove pollution from secondary inks
                    double minFreeSum = minFree.Sum();
                    Vector aggregatedSat = new Vector(3, min * Un * (maxInkSum - 1.0) / 3);
                    aggregatedSat.AddInplace(t);
                    Vector maxSat;
                    if (U <= maxInkSum - minFreeSum)
                    {
                        maxSat = minFree;
                    }
                    else
                    {
                        maxSat = minFree * ((maxInkSum - U) / (minFreeSum + d001));
                    }

                    // Near gray, compl below .1 drops Un toward 0, so colours with almost no
                    // saturation use the aggregated mix.
                    if (compl < satX)
                    {
                        Un *= compl / satX;
                    }
                    // finally, modify the scheme in two directions
                    // color range: square law so that saturated colors get more priority over pastell colors and grays which are generated with mediocre U4 even to the edges
                    // saturation: if there are color locks left, use color to combine all unsaturated colors to 'black', i.e. fill rest until maxInkSum
                    for ( int ii=0; ii < 3; ii++)
                        CMYK[ii] = Un * maxSat[ii] + (1- Un) * aggregatedSat[ii];
                    break;

                default:
                    break;
            }
            return CMYK;
        }

    }       //end of class
}
