/*
 * Inverts a color simulator through a Lab lookup table built once in the constructor and refined
 * per query. The constructor samples a 20x20x20 RGB grid, subdividing each cell more finely where
 * Lab changes faster along its edges. Each sample is filed under its nearest Lab node, and each
 * node keeps its closest sample. FindInverse starts from the node's RGB and improves it with
 * Tweak, a random local search with an adaptive radius. Cancelling returns early and leaves later
 * nodes empty.
 */
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using WelviMex.Basic;

namespace WelviMex.ProfilerBasic
{
    public class InvertSimDirect : InvertSimBase
    {
        private IColorSim simObject;
        private int nClutPoints;
        /// <summary>
        /// There is one entry per Lab node; an entry whose lab is null has received no sample.
        /// </summary>
        private ColorItem[] colorItemLUT;

        private const int rgbGrid = 20; //analyse 20x20x20 color combinations
        private const int gridSurf = 2; //do not analyse surface -> infinite dE values on borders in LUT (each edge is darker/brighter)

        private int debugMaxIter;
        private int debugSumIter;
        private int debugCount;
        private double debugIterAver;

        public InvertSimDirect(IColorSim simObject, int nClutPoints, ProgressItem progress)
        {
            this.simObject = simObject;
            this.nClutPoints = nClutPoints;
            colorItemLUT = new ColorItem[MultiDim.CalcLutLength(3, nClutPoints)];
            int bound = 7;
            // Target Lab change per subdivision: with 33 nodes it is 256/33/6 ≈ 1.29.
            double bitStep = 256.0 / nClutPoints / 6.0;

            int iRgb, iG, iB;
            Vector rgbOrigin;
            double angleStep;
            int bound1;
            int maxRgbR, maxRgbG, maxRgbB;
            int rgbLoopCountR, rgbLoopCountG, rgbLoopCountB;
            ColorItem item = new ColorItem();
            progress.Maximum = rgbGrid;
            for (iRgb = 0; iRgb < rgbGrid; iRgb++)
            {
                for (iG = 0; iG < rgbGrid; iG++)
                {
                    for (iB = 0; iB < rgbGrid; iB++)
                    {
                        rgbOrigin = HeMe.NewVect3(iRgb, iG, iB);
                        angleStep = bitStep;
                        bound1 = bound;
                        int[] dim = { iRgb, iG, iB };
                        // Cells within two of any cube face use half the step and a cap of
                        // (int)(7/0.5+0.5) = 14 subdivisions.
                        if (dim.Min() < gridSurf || dim.Max() >= (rgbGrid - gridSurf))
                        {
                            angleStep = bitStep * 0.5;
                            bound1 = (int)((double)bound / 0.5 + 0.5);
                        }
                        // Subdivisions per axis follow the largest Lab length of the cell's four
                        // parallel edges. A 5.0 edge with step 1.29 gives ceil(3.87) = 4, which is
                        // then clamped to 2..bound1.
                        maxRgbR = (int)Math.Ceiling(CalcMaxDE_RGB(rgbOrigin, dR, dR_0) / angleStep);
                        maxRgbG = (int)Math.Ceiling(CalcMaxDE_RGB(rgbOrigin, dG, dG_0) / angleStep);
                        maxRgbB = (int)Math.Ceiling(CalcMaxDE_RGB(rgbOrigin, dB, dB_0) / angleStep);
                        maxRgbR = HeMe.Bound(maxRgbR, gridSurf, bound1);
                        maxRgbG = HeMe.Bound(maxRgbG, gridSurf, bound1);
                        maxRgbB = HeMe.Bound(maxRgbB, gridSurf, bound1);
                        // Other cells stop one short because the next cell starts there. Only the
                        // last cell, index 19, includes its far end, so RGB 1.0 gets sampled.
                        rgbLoopCountR = iRgb == 19 ? maxRgbR : maxRgbR - 1; //small adjust
                        rgbLoopCountG = iG == 19 ? maxRgbG : maxRgbG - 1;
                        rgbLoopCountB = iB == 19 ? maxRgbB : maxRgbB - 1;
                        for (int iRgbR = 0; iRgbR <= rgbLoopCountR; iRgbR++)
                        {
                            for (int iRgbG = 0; iRgbG <= rgbLoopCountG; iRgbG++)
                            {
                                for (int iRgbB = 0; iRgbB <= rgbLoopCountB; iRgbB++)
                                {
                                    item.rgb = (HeMe.NewVect3(iRgb + (double)iRgbR / maxRgbR, iG + (double)iRgbG / maxRgbG, iB + (double)iRgbB / maxRgbB) / rgbGrid);
                                    item.lab = simObject.SimulateLabAt(item.rgb);
                                    item.dE = 0.0;
                                    QuantizeItemToLut(item.lab, item);
                                    if (MySettings.rgbEdgeSmear <= 0.0)
                                    {
                                        continue;
                                    }
                                    // Near the cube surface the sample is also filed at a Lab
                                    // point pushed outward from (45,0,0), so nodes just outside
                                    // the sampled colors can receive an entry.
                                    if (item.rgb.Max() > 0.95 || item.rgb.Min() < 0.05)
                                    {
                                        Vector blackAxe = HeMe.NewVect3(45.0, 0.0, 0.0);
                                        Vector arrL = item.lab - blackAxe;
                                        // L is scaled by 2.55 for the push and unscaled
                                        // afterwards, so lightness counts like a 0..255 value.
                                        arrL[0] *= 2.55;
                                        double norm = arrL.Norm();
                                        if (norm > 0.0)
                                        {
                                            // 255 / nClutPoints is integer division: with 33 nodes
                                            // it is 7, so the vector grows by 7 × rgbEdgeSmear Lab
                                            // units.
                                            double multi = (norm + 255 / nClutPoints * MySettings.rgbEdgeSmear) / norm;
                                            arrL = arrL * multi;
                                            arrL[0] /= 2.55;
                                            // dE is still measured from the sample's own lab, so
                                            // this entry loses to any real sample closer to the
                                            // node.
                                            QuantizeItemToLut(blackAxe + arrL, item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                progress.Value++;
                if (progress.IsCanceled)
                {
                    return;
                }
            }
        }

        private void QuantizeItemToLut(Vector labPos, ColorItem item)
        {
            int[] dim = FillLabLut.QuantizeLabToIndex(labPos, nClutPoints); //INDEX QUANTIZE!
            // dE is the distance from the chosen node's Lab to item.lab, even when labPos was
            // shifted.
            item.dE = (FillLabLut.CalcLabFromIndex(dim, nClutPoints) - item.lab).Norm();
            int linIdx = MultiDim.CalcLinIndex(dim, 3, nClutPoints);
            // An empty node, or one holding a farther sample, is replaced; on equal dE the first
            // sample stays.
            if (colorItemLUT[linIdx].lab == null || colorItemLUT[linIdx].dE > item.dE)
            {
                colorItemLUT[linIdx] = item;
            }

        }

        /// <summary>
        /// dR, dG and dB are unit edges along one axis. Each _0 array holds the four offsets that
        /// place that edge on the four parallel edges of a grid cube.
        /// </summary>
        private Vector dR = HeMe.NewVect3(1.0, 0.0, 0.0);
        private Vector [] dR_0 = new Vector[]{
            HeMe.NewVect3(0.0, 0.0, 0.0),
            HeMe.NewVect3(0.0, 1.0, 0.0),
            HeMe.NewVect3(0.0, 0.0, 1.0),
            HeMe.NewVect3(0.0, 1.0, 1.0)
        };
        private Vector dG = HeMe.NewVect3(0.0, 1.0, 0.0);
        private Vector[] dG_0 = new Vector[]{
            HeMe.NewVect3(0.0, 0.0, 0.0),
            HeMe.NewVect3(1.0, 0.0, 0.0),
            HeMe.NewVect3(0.0, 0.0, 1.0),
            HeMe.NewVect3(1.0, 0.0, 1.0)
        };
        private Vector dB = HeMe.NewVect3(0.0, 0.0, 1.0);
        private Vector[] dB_0 = new Vector[]{
            HeMe.NewVect3(0.0, 0.0, 0.0),
            HeMe.NewVect3(1.0, 0.0, 0.0),
            HeMe.NewVect3(0.0, 1.0, 0.0),
            HeMe.NewVect3(1.0, 1.0, 0.0)
        };

        /// <summary>
        /// Returns the largest Lab length among the four cube edges in the given direction at this
        /// grid cell.
        /// </summary>
        private double CalcMaxDE_RGB(Vector rgbOrigin, Vector edge, Vector[] corners)
        {
            Vector deV = new Vector(4);
            for (int i = 0; i < 4; i++)
            {
                Vector p11 = simObject.SimulateLabAt((rgbOrigin + corners[i]) / rgbGrid);
                Vector p12 = simObject.SimulateLabAt((rgbOrigin + corners[i] + edge) / rgbGrid);
                deV[i] = (p12 - p11).Norm();
            }
            return deV.Max();
        }

        public override double FindInverse(Vector lab, out Vector result)
        {
            int a = MultiDim.CalcLinIndex(FillLabLut.QuantizeLabToIndex(lab, nClutPoints), 3, nClutPoints);
            if (colorItemLUT[a].lab == null)
            {
                result = new Vector(3, 1.0);
                return double.MaxValue;
            }
            ColorItem item = colorItemLUT[a];

            // The starting error is measured against the actual target, not the node's Lab.
            item.dE = (lab - item.lab).Norm();
            ColorItem cItemA = item;
            int iter;
            // Initial search radius: with 33 nodes it is 1/198 ≈ 0.005.
            double rangeRnd = 1.0 / (nClutPoints * 6.0);
            Tweak(lab, ref cItemA, simObject, ref rangeRnd, 500, null, out iter);
            // Only runs that end before the 500-iteration limit enter the statistics.
            if (iter < 500)
            {
                if (iter > debugMaxIter)
                {
                    debugMaxIter = iter;
                }
                debugSumIter += iter;
                debugCount++;
                debugIterAver = ((double)debugSumIter) / debugCount;
            }
            result = cItemA.rgb;
            return cItemA.dE;
        }

        public static void Tweak(Vector labTarget, ref ColorItem currentColor, IColorSim simObject, ref double dRangeRND, int maxIteration, Vector weightLCh, out int iter)
        {
            iter = 0;
            ColorItem item = new ColorItem();
            // A fresh seed-0 generator per call makes the same input give the same result.
            Random rnd = new Random(0);
            // Stops once the error is 0.1 or less, or after maxIteration tries. A start already
            // within 0.1 returns unchanged with iter 0.
            while (iter < maxIteration && currentColor.dE > 0.1)
            {
                item.rgb = currentColor.rgb.Clone();
                for (int iD = 0; iD < 3; iD++)
                {
                    // Each channel moves uniformly within ±dRangeRND and is clamped to 0..1.
                    item.rgb[iD] = HeMe.Bound(item.rgb[iD] + dRangeRND * (rnd.NextDouble() - 0.5) * 2, 0.0, 1.0);
                }
                item.lab = simObject.SimulateLabAt(item.rgb);
                if (weightLCh != null)
                {
                    Vector diff;
                    bool correct;
                    FillLabLut.CalcDiffLch(labTarget, item.lab, out diff, out correct);
                    // With weights, the error is the product of the LCh difference vector with
                    // weightLCh instead of the Lab distance.
                    item.dE = diff * weightLCh;
                }
                else
                    item.dE = (item.lab - labTarget).Norm();
                // An improvement is kept and widens the radius by 1.5, while a miss narrows it by
                // 0.9. The caller sees the final radius through ref.
                if (item.dE < currentColor.dE)
                {
                    currentColor = item;
                    dRangeRND = dRangeRND * 1.5;
                }
                else
                {
                    dRangeRND = dRangeRND * 0.9;
                }
                iter++;
            }
        }
    }
}
