/*
 * Holds a vector-valued look-up table on a regular grid with the same number of points in every
 * input dimension, interpolates it (tetrahedrally in 3D) and writes parts of it out as text.
 * FillMultiDim and its Lab subclasses fill selected cells of such a table from their neighbors and
 * smooth it. Cells whose flag channel is 0 are kept as seeds; DoCalcInfoLut gives every other cell
 * a breadth-first layer number counted from those seeds. DoFill then overwrites those cells in
 * ascending layer order with weighted means of cells from earlier layers. FillLabLut reads the
 * grid as Lab coordinates, weights neighbors by Lab distance and refreshes its simulated Lab after
 * each write, while ProgressItem carries progress and cancellation between these loops and their
 * caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Security.Cryptography;
using MathNet.Numerics.LinearAlgebra;

namespace WelviMex.Basic
{
    //--------------------
    // Multi dimensional interpolator
    [Serializable]
    public class MultiDim : EdlObject
    {
        /// <summary>
        /// One output vector per grid point, stored row-major with input dimension 0 most
        /// significant (see CalcLinIndex); entries start null and must be set before interpolating.
        /// </summary>
        Vector[] lut;
        /// <summary>
        /// Forward differences along dimensions 2, 1 and 0, built lazily by CalcInterpol3DTetra;
        /// lutDxxxValid says whether they match lut, and every whole-vector write to lut clears it.
        /// </summary>
        Vector[] lutD001, lutD010, lutD100;
        bool lutDxxxValid;
        int countPerDim = 2;
        int inputDim = 3;
        /// <summary>
        /// Linear index offsets of the cube corners relative to corner 000, digits in dimension
        /// order 0,1,2; set only for 3D tables, so they stay 0 otherwise. With 5 points per
        /// dimension: _001 = 1, _010 = 5, _100 = 25, _111 = 31.
        /// </summary>
        int _001;
        int _010;
        int _100;
        int _110;
        int _011;
        int _101;
        int _111;

        /// <summary>
        /// Allocates countPerDim^inputDim empty slots. The corner offsets are filled only for
        /// inputDim 3, which the tetrahedral path, VolumeOfGridCell and the RGB text dumps rely on.
        /// </summary>
        public MultiDim(int inputDim, int countPerDim)
        {
            this.inputDim = inputDim;
            this.countPerDim = countPerDim;
            this.lut = new Vector[CalcLutLength()];
            if (inputDim == 3)
                CalcLinIndexOffsets3d();
        }

        /// <summary>
        /// Input coordinates are expected in 0..1 per dimension; 1D uses linear, 2D bilinear and 3D
        /// tetrahedral interpolation, while any other dimension count throws
        /// NotImplementedException via CalcInterpolND.
        /// </summary>
        public Vector CalcInterpol(Vector input)
        {
            if (input.Length != inputDim)
                throw new MultiDimDimMismatchException();

            switch (inputDim)
            {
                case 1: return CalcInterpol1D(input);
                case 2: return CalcInterpol2D(input);
                case 3: return CalcInterpol3DTetra(input);
                default: return CalcInterpolND(input);
            }
        }

        /// <summary>
        /// Blends the two grid points around the input. Example with 5 points: input 0.6 scales to
        /// 2.4, so cell 2 and remainder 0.4 give 0.6·lut[2] + 0.4·lut[3].
        /// </summary>
        Vector CalcInterpol1D(Vector input)
        {
            Vector vectReminder;
            int[] vPosInGrid = new int[1];
            QuantizeToGrid(input, vPosInGrid, out vectReminder);
            return lut[vPosInGrid[0]] * (1 - vectReminder[0])
            + lut[vPosInGrid[0] + 1] * (vectReminder[0]);
        }

        Vector CalcInterpol2D(Vector input)
        {
            Vector vectReminder;
            int[] vPosInGrid = new int[2];
            QuantizeToGrid(input, vPosInGrid, out vectReminder);

            // Offsets {0,1} and {1,0} evaluate to 1 and countPerDim, so the four cell corners are
            // start, start+1, start+countPerDim and start+countPerDim+1, each weighted by the
            // product of the remainders or their complements.
            int indexOffset00 = CalcLinIndex(vPosInGrid);
            int indexOffset01 = CalcLinIndex(new int[] { 0, 1 });
            int indexOffset10 = CalcLinIndex(new int[] { 1, 0 });

            return lut[indexOffset00]
                * (1 - vectReminder[0]) * (1 - vectReminder[1])
                + lut[indexOffset00 + indexOffset01]
                * (1 - vectReminder[0]) * vectReminder[1]
                + lut[indexOffset00 + indexOffset10]
                * (vectReminder[0]) * (1 - vectReminder[1])
                + lut[indexOffset00 + indexOffset10 + indexOffset01]
                * vectReminder[0] * vectReminder[1];
        }

        /// <summary>
        /// Only the three axis offsets need CalcLinIndex; the diagonal ones are sums because the
        /// linear index is linear in the position.
        /// </summary>
        void CalcLinIndexOffsets3d()
        {
            _001 = CalcLinIndex(new int[] { 0, 0, 1 });
            _010 = CalcLinIndex(new int[] { 0, 1, 0 });
            _100 = CalcLinIndex(new int[] { 1, 0, 0 });
            _110 = _100 + _010;
            _011 = _010 + _001;
            _101 = _100 + _001;
            _111 = _100 + _010 + _001;
        }

        /// <summary>
        /// Trilinear variant: each of the eight cube corners is weighted by the product of r or 1−r
        /// per dimension, so the weights sum to 1.
        /// </summary>
        Vector CalcInterpol3D(Vector input)
        {
            Vector vectReminder;
            int[] vPosInGrid = new int[3];
            QuantizeToGrid(input, vPosInGrid, out vectReminder);

            int nIndexStart = CalcLinIndex(vPosInGrid);
            return lut[nIndexStart]
                * (1 - vectReminder[0]) * (1 - vectReminder[1]) * (1 - vectReminder[2])
                + lut[nIndexStart + _001]
                * (1 - vectReminder[0]) * (1 - vectReminder[1]) * vectReminder[2]
                + lut[nIndexStart + _010]
                * (1 - vectReminder[0]) * vectReminder[1] * (1 - vectReminder[2])
                + lut[nIndexStart + _010 + _001]
                * (1 - vectReminder[0]) * vectReminder[1] * vectReminder[2]
                + lut[nIndexStart + _100]
                * vectReminder[0] * (1 - vectReminder[1]) * (1 - vectReminder[2])
                + lut[nIndexStart + _100 + _001]
                * vectReminder[0] * (1 - vectReminder[1]) * vectReminder[2]
                + lut[nIndexStart + _100 + _010]
                * vectReminder[0] * vectReminder[1] * (1 - vectReminder[2])
                + lut[nIndexStart + _100 + _010 + _001]
                * vectReminder[0] * vectReminder[1] * vectReminder[2];
        }

        /// <summary>
        /// The remainder ordering picks one of six tetrahedra of the cube that share the diagonal
        /// 000–111; the result is lut at corner 000 plus each remainder times the difference along
        /// one edge of a path from 000 to 111.
        /// </summary>
        Vector CalcInterpol3DTetra(Vector input)
        {
            Vector vectReminder;
            int[] vPosInGrid = new int[3];
            int nIndex;
            double xR, yR, zR;
            Vector res;

            // init difference table
            if (lutDxxxValid == false)
            {
                // Difference tables are rebuilt only after the table changed through Lut, an
                // indexer or CopyLutFromUShortArray; element writes into a stored vector do not
                // clear lutDxxxValid.
                int n = lut.Length;
                lutD001 = new Vector[n];
                lutD010 = new Vector[n];
                lutD100 = new Vector[n];
                for (int i = 0; i < n; i++)
                {
                    lutD001[i] = CalcLutDiff(_001, n, i);
                    lutD010[i] = CalcLutDiff(_010, n, i);
                    lutD100[i] = CalcLutDiff(_100, n, i);
                }
                lutDxxxValid = true;
            }

            // calc tetra
            vPosInGrid = new int[3];
            QuantizeToGrid(input, vPosInGrid, out vectReminder);

            nIndex = CalcLinIndex(vPosInGrid);
            zR = vectReminder[2];
            yR = vectReminder[1];
            xR = vectReminder[0];
            res = lut[nIndex].Clone();

            // The branches sort the remainders x (dim 0), y (dim 1) and z (dim 2); the largest
            // moves first. Example x=0.5, z=0.3, y=0.1 takes the path 000→100→101→111, giving
            // lut[000] + 0.5·(lut[100]−lut[000]) + 0.3·(lut[101]−lut[100]) +
            // 0.1·(lut[111]−lut[101]).
            if (zR >= yR)
            {
                if (xR >= yR)
                {
                    if (xR >= zR)
                        res += zR * lutD001[nIndex + _100] + yR * lutD010[nIndex + _101] + xR * lutD100[nIndex];
                    else
                        res += zR * lutD001[nIndex] + yR * lutD010[nIndex + _101] + xR * lutD100[nIndex + _001];
                }
                else
                    res += zR * lutD001[nIndex] + yR * lutD010[nIndex + _001] + xR * lutD100[nIndex + _011];
            }
            else
            {
                if (xR >= zR)
                {
                    if (xR >= yR)
                        res += zR * lutD001[nIndex + _110] + yR * lutD010[nIndex + _100] + xR * lutD100[nIndex];
                    else
                        res += zR * lutD001[nIndex + _110] + yR * lutD010[nIndex] + xR * lutD100[nIndex + _010];
                }
                else
                    res += zR * lutD001[nIndex + _010] + yR * lutD010[nIndex] + xR * lutD100[nIndex + _011];
            }

            return res;
        }

        /// <summary>
        /// Difference from entry i to entry i+indexOffset, or a zero vector of the same length when
        /// that neighbor lies past the end of the table, so the tables have no out-of-range
        /// entries.
        /// </summary>
        Vector CalcLutDiff(int indexOffset, int nCount, int i)
        {
            Vector r;
            if (i + indexOffset < nCount)
                r = lut[i + indexOffset] - lut[i];
            else
                r = new Vector(lut[i].Length, 0);
            return r;
        }

        Vector CalcInterpolND(Vector input)
        {
            throw new NotImplementedException(Properties.Resources.Error_multi_dim_look_up_table_is_not);
        }

        /// <summary>
        /// Scales to grid units, truncates to a cell index bounded to 0..countPerDim−2 so the upper
        /// neighbor index+1 exists, and keeps the fractional rest. Input 1.0 with 5 points: 4.0
        /// gives cell 3 and remainder 1.0, landing exactly on the last point. Inputs outside 0..1
        /// give remainders outside 0..1 and so extrapolate.
        /// </summary>
        void QuantizeToGrid(Vector input, int[] vPosInGrid, out Vector vectReminder)
        {
            vectReminder = input * (countPerDim - 1);
            for (int i = 0; i < inputDim; i++)
            {
                vPosInGrid[i] = (int)vectReminder[i];
                vPosInGrid[i] = HeMe.Bound(vPosInGrid[i], 0, countPerDim - 2);
                vectReminder[i] -= (vPosInGrid[i]);
            }
        }

        /// <summary>
        /// Nearest grid index per dimension, rounding halves up for non-negative values; no
        /// bounding is applied. Example with 17 points: 0.53 gives 8.48 + 0.5, truncated to 8.
        /// </summary>
        public int[] QuantizeToGridRound(Vector input)
        {
            int[] res = new int[inputDim];
            for (int i = 0; i < inputDim; i++)
                res[i] = (int)(input[i] * (countPerDim - 1) + 0.5);
            return res;
        }

        /// <summary>
        /// Signed volume: the cross product of two edges, multiplied with the third edge and
        /// divided by 6; its sign follows the orientation of the four points.
        /// </summary>
        public double VolumeOfTetraeder(Vector v0, Vector v1, Vector v2, Vector v3)
        {
            return Vector.CrossProduct(v2 - v0, v1 - v0)
                * (v3 - v0) / (6);
        }

        /// <summary>
        /// Treats the output vectors at the cell's corners as 3D points and splits the mapped cube
        /// into six tetrahedra around the diagonal 000–111, each using two adjacent corners of the
        /// ring 001, 011, 010, 110, 100, 101. mDimIndex must be below countPerDim−1 in every
        /// dimension so corner 111 exists. A negative tetrahedron is logged as "x y z tetra volume"
        /// and makes the result false; dVol is the signed sum.
        /// </summary>
        public bool VolumeOfGridCell(int[] mDimIndex, StringBuilder sDegenTetra, out double dVol, out string sVolInfo, ref int nDegenTetras)
        {
            bool retVal = true;
            int[,] indexOffsets = {
                { _001, _011 },
                { _011, _010 },
                { _010, _110 },
                { _110, _100 },
                { _100, _101 },
                { _101, _001 }
            };
            dVol = 0;
            int nIndex = CalcLinIndex(mDimIndex);
            for (int i = 0; i < 6; i++)
            {
                double dVolThis = VolumeOfTetraeder(
                    Lut[nIndex], Lut[nIndex + indexOffsets[i, 0]], Lut[nIndex + indexOffsets[i, 1]], Lut[nIndex + _111]);
                dVol += dVolThis;
                if (dVolThis < 0)
                {
                    retVal = false;
                    nDegenTetras++;
                    sDegenTetra.AppendFormat("{0} {1} {2} {3} {4:e4}", mDimIndex[0], mDimIndex[1], mDimIndex[2], i, dVolThis); sDegenTetra.AppendLine();
                }
            }
            sVolInfo = String.Format("{0} {1} {2} {3:e4}", mDimIndex[0], mDimIndex[1], mDimIndex[2], dVol);
            return retVal;
        }

        /// <summary>
        /// Writes polylines of the first three output channels. For each of six pairs it walks
        /// countPerDim points from corner 000 along the first offset, then along the second offset,
        /// ending at corner 111. Example with 5 points and pair {_001, _110}: indices 0..4, then 4,
        /// 34, 64, 94, 124. Blank lines separate the lines.
        /// </summary>
        public void GetRGBCMYKLines(StringBuilder res)
        {
            int[,] indexOffsets = {
                {_001, _110},
                {_011, _100},
                {_010, _101},
                {_110, _001},
                {_100, _011},
                {_101, _010}
            };
            int index = 0;
            for (int i = 0; i < indexOffsets.GetLength(0); i++)
            {
                index = 0;
                for (int c = 0; c < 2; c++)
                {
                    for (int j = 0; j < CountPerDim; j++)
                    {
                        res.AppendFormat("{0:f3} {1:f3} {2:f3}", Lut[index][0], Lut[index][1], Lut[index][2]);
                        res.AppendLine();
                        index += indexOffsets[i, c];
                    }
                    // The inner loop leaves index one step past the edge; stepping back makes the
                    // second walk start on the corner just written.
                    index -= indexOffsets[i, c];
                    res.AppendLine();
                }
                res.AppendLine();
            }
            // Finally the diagonal from corner 000 to corner 111.
            index = 0;
            for (int i = 0; i < CountPerDim; i++)
            {
                res.AppendFormat("{0:f3} {1:f3} {2:f3}", Lut[index][0], Lut[index][1], Lut[index][2]);
                res.AppendLine();
                index += _111;
            }
        }

        /// <summary>
        /// For each dimension k, fixes that index to r, g or b respectively and writes, per output
        /// channel 0..2, a countPerDim × countPerDim tab-separated grid over the other two
        /// dimensions, with the lower-numbered one as rows.
        /// </summary>
        public void GetRGBPlanes(int r, int g, int b, StringBuilder res)
        {
            int[] rgbPlaneNo = { r, g, b };
            int[,] indexOffsets = {
                { _100, _010, _001 },
                { _010, _100, _001 },
                { _001, _100, _010 },
            };
            for (int rgbPlaneNo2 = 0; rgbPlaneNo2 < 3; rgbPlaneNo2++)
            {
                for (int i = 0; i < 3; i++)
                {
                    for (int i1 = 0; i1 < CountPerDim; i1++)
                    {
                        for (int i2 = 0; i2 < CountPerDim; i2++)
                        {
                            int nIndex = indexOffsets[rgbPlaneNo2, 0] * rgbPlaneNo[rgbPlaneNo2]
                                + indexOffsets[rgbPlaneNo2, 1] * i1
                                + indexOffsets[rgbPlaneNo2, 2] * i2;
                            res.AppendFormat("{0:f3}\t", Lut[nIndex][i]);
                        }
                        res.AppendLine();
                    }
                    res.AppendLine();
                }
            }
        }

        /// <summary>
        /// Horner scheme with position 0 as the most significant digit. With 5 points, {1,2,3}
        /// gives (1·5+2)·5+3 = 38. Negative components are accepted, which lets neighbor offsets be
        /// turned into signed index differences.
        /// </summary>
        static public int CalcLinIndex(int[] pos, int nInputDim, int nCountPerDim)
        {
            int linearIndex = 0;
            for (int i = 0; i < nInputDim; i++)
                linearIndex = linearIndex * nCountPerDim + pos[i];
            return linearIndex;
        }

        public int CalcLinIndex(int[] pos)
        {
            return CalcLinIndex(pos, inputDim, countPerDim);
        }

        /// <summary>
        /// Inverse of CalcLinIndex, peeling digits from the last dimension: 38 with 5 points gives
        /// {1,2,3}.
        /// </summary>
        public int[] CalcMDimIndex(int linIndex)
        {
            int[] res = new int[inputDim];
            for (int i = inputDim - 1; i >= 0; i--)
            {
                res[i] = linIndex % countPerDim;
                linIndex /= countPerDim;
            }
            return res;
        }

        public int CountPerDim { get { return countPerDim; } }
        public int InputDim { get { return inputDim; } }
        /// <summary>
        /// The setter rejects a table of the wrong length and invalidates the cached difference
        /// tables; the getter hands out the live array.
        /// </summary>
        public Vector[] Lut
        {
            get { return lut; }
            set
            {
                if (value.Length != CalcLutLength())
                    throw new Exception(Properties.Resources.Error_Lut_has_incorrect_number_of_va);
                lut = value;
                lutDxxxValid = false;
            }
        }

        /// <summary>
        /// Flattens the table channel-interleaved (all channels of entry 0, then entry 1, and so
        /// on), adding 0.5 before the cast to round non-negative values; every entry is assumed to
        /// have as many channels as entry 0.
        /// </summary>
        public UInt16[] CopyLutToUshortArray()
        {
            int nCount = lut.Length;
            int nChannels = lut[0].Length;
            UInt16[] retVal = new UInt16[nCount * nChannels];
            int j = 0;
            for (int i = 0; i < nCount; i++)
                for (int c = 0; c < nChannels; c++)
                    retVal[j++] = (UInt16)(lut[i][c] + 0.5);
            return retVal;
        }
        public byte[] CopyLutToByteArray()
        {
            int nCount = lut.Length;
            int nChannels = lut[0].Length;
            byte[] retVal = new byte[nCount * nChannels];
            int j = 0;
            for (int i = 0; i < nCount; i++)
                for (int c = 0; c < nChannels; c++)
                    retVal[j++] = (byte)(lut[i][c] + 0.5);
            return retVal;
        }

        /// <summary>
        /// Reads the same interleaved layout back, building a fresh vector per entry, and clears
        /// the difference-table cache.
        /// </summary>
        public bool CopyLutFromUShortArray(UInt16[] input, int nOutputChannels)
        {
            bool retVal = false;
            // The table is overwritten only when the sizes match, and only then is true returned.
            if (input.Count() == lut.Length * nOutputChannels)
            {
                retVal = true;
                lutDxxxValid = false;
                for (int j = 0; j < lut.Length; j++)
                {
                    Vector t = new Vector(nOutputChannels);
                    for (int i = 0; i < nOutputChannels; i++)
                        t[i] = input[j * nOutputChannels + i];
                    lut[j] = t;
                }
            }
            return retVal;
        }

        /// <summary>
        /// countPerDim raised to inputDim by repeated multiplication, e.g. 17 points in 3
        /// dimensions give 4913 entries.
        /// </summary>
        static public int CalcLutLength(int inputDim, int countPerDim)
        {
            int nLutLength = 1;
            for (int i = 0; i < inputDim; i++)
                nLutLength *= countPerDim;
            return nLutLength;
        }

        public int CalcLutLength()
        {
            return CalcLutLength(inputDim, countPerDim);
        }

        /// <summary>
        /// Assigning a whole vector clears the difference-table cache; writing into the returned
        /// vector does not.
        /// </summary>
        public Vector this[int linIndex]
        {
            get { return lut[linIndex]; }
            set { lut[linIndex] = value; lutDxxxValid = false; }
        }

        public Vector this[int[] multiDimIndex]
        {
            get { return lut[CalcLinIndex(multiDimIndex)]; }
            set { lut[CalcLinIndex(multiDimIndex)] = value; lutDxxxValid = false; }
        }

        /// <summary>
        /// Odometer increment: the last element moves fastest and each element runs from start to
        /// start+countPerElement−1. Example with start −2 and 5 values: {−2,−2,2} becomes
        /// {−2,−1,−2}. When the first element overflows, all elements are back at start and false
        /// is returned, so a do/while loop visits every combination once and leaves the array
        /// reset.
        /// </summary>
        static public bool IncrementIndex(int[] multiDimIndex, int start, int countPerElement)
        {
            multiDimIndex[multiDimIndex.Length - 1]++;
            for (int i = multiDimIndex.Length - 1; i > 0; i--)
                if (multiDimIndex[i] >= start + countPerElement)
                {
                    multiDimIndex[i - 1]++;
                    multiDimIndex[i] = start;
                }
                else break;
            if (multiDimIndex[0] >= start + countPerElement)
            {
                multiDimIndex[0] = start;
                return false;
            }
            return true;
        }

        public bool IncrementIndex(int[] multiDimIndex)
        {
            return IncrementIndex(multiDimIndex, 0, countPerDim);
        }

        /// <summary>
        /// True when every component lies in 0..countPerDim−1.
        /// </summary>
        public bool IsInRange(int[] multiDimIndex)
        {
            foreach (int v in multiDimIndex)
                if (v < 0 || v >= countPerDim)
                    return false;
            return true;
        }
        /// <summary>
        /// Per-dimension check with inclusive lower and exclusive upper limits; FillMultiDim passes
        /// limits shifted by a neighbor offset, so this tests whether the neighbor lies inside the
        /// grid.
        /// </summary>
        static public bool IsInRange(int[] multiDimIndex, int[] lowerlimit, int[] upperLimExcl)
        {
            for (int i = 0; i < multiDimIndex.Length; i++)
                if (multiDimIndex[i] < lowerlimit[i] || multiDimIndex[i] >= upperLimExcl[i])
                    return false;
            return true;
        }

        /// <summary>
        /// Prints channels 2, 1, 0 of each entry to the debug output, with an extra line break
        /// after each run of countPerDim entries and another after each countPerDim² entries.
        /// </summary>
        public void Dump()
        {
            int n = CalcLutLength();
            for (int i = 0; i < n; i++)
            {
                int r = (i + 1) % countPerDim;
                int g = (i + 1) % (countPerDim * countPerDim);
                Debug.WriteLine(String.Format("{0,4:N2} {1,4:N2} {2,4:N2}", this[i][2], this[i][1], this[i][0]) + ((r == 0) ? "\n" : "")
                    + ((g == 0) ? "\n" : ""));
            }
        }

    }

    //--------------------

    public abstract class FillMultiDim : EdlObject
    {
        /// <summary>
        /// A neighbor offset within ±2 in each dimension, with its signed linear index difference,
        /// the limits that keep the neighbor inside the grid, and its Euclidean length; CompareTo
        /// orders offsets by length.
        /// </summary>
        protected struct NeighborInfo : IComparable
        {
            public int[] relativIndex;
            public int relativLinIndex;
            public int[] indexLowerLimit;
            public int[] indexUpperLimit;
            public double dist;
            public int CompareTo(object obj)
            {
                NeighborInfo? n1 = obj as NeighborInfo?;
                if (n1 != null)
                    return dist.CompareTo(n1.Value.dist);
                else return 1;
            }
        }

        /// <summary>
        /// Pairs a cell with its layer value so DoFill can process cells in ascending layer order.
        /// </summary>
        struct OrderdElement : IComparable
        {
            public double layer;
            public int linIndex;
            public int CompareTo(object obj)
            {
                OrderdElement? n1 = obj as OrderdElement?;
                if (n1 != null)
                    return layer.CompareTo(n1.Value.layer);
                else return 1;
            }
        }

        /// <summary>
        /// The table that DoFill and DoBlur3d overwrite in place.
        /// </summary>
        protected MultiDim mDimData;
        /// <summary>
        /// Holds one value per cell: exactly 1 for seeds, which stay unchanged, and a number of at
        /// least 2 for the rest, whose integer part is the breadth-first layer; null when no seed
        /// exists.
        /// </summary>
        protected MultiDim mDimInf;           // info: are we allowed to set the value of this position: layer is >= 0
        /// <summary>
        /// Only channel 0 is read: cells where it equals 0 become the seeds, and every other cell
        /// is recomputed by DoFill.
        /// </summary>
        MultiDim mDimFlag;                    // DataFlag: Inidicates valid data = 1, invalid data = 0
        /// <summary>
        /// All offsets of the 5^d window except the origin (124 in 3D), sorted by length.
        /// </summary>
        NeighborInfo[] neighborInfos;

        /// <summary>
        /// Builds the neighbor table from a scratch 5-point table used only to count the 5^d
        /// offsets, then labels layers. Lower limit = −offset and upper = countPerDim − offset, so
        /// IsInRange(index, lower, upper) holds exactly when index + offset is in the grid. Example
        /// with 5 points, offset {0,−1,1}: linear difference −5+1 = −4.
        /// </summary>
        public FillMultiDim(MultiDim mDimData, MultiDim mDimFlag)
        {
            int inputDim = mDimData.InputDim;
            this.mDimData = mDimData;
            this.mDimFlag = mDimFlag;
            this.mDimInf = new MultiDim(inputDim, mDimData.CountPerDim);
            MultiDim mdTmp = new MultiDim(inputDim, 5);
            int n = mdTmp.CalcLutLength();
            neighborInfos = new NeighborInfo[n - 1];
            int[] currIndex = new int[inputDim];
            int[] startIdx = new int[inputDim];
            int[] stopIdx = new int[inputDim];
            int nCount = 0;
            for (int i = 0; i < currIndex.Length; i++)
            {
                currIndex[i] = -2;
                stopIdx[i] = mDimData.CountPerDim;
            }

            // Walks all offsets from {−2,…} to {2,…}, skipping the zero offset.
            do
            {
                if (!HeMe.ValueEqual(currIndex, startIdx))
                {
                    neighborInfos[nCount].indexLowerLimit = HeMe.Sub(startIdx, currIndex);
                    neighborInfos[nCount].indexUpperLimit = HeMe.Sub(stopIdx, currIndex);
                    neighborInfos[nCount].relativIndex = (int[])currIndex.Clone();
                    neighborInfos[nCount].relativLinIndex = mDimData.CalcLinIndex(currIndex);
                    neighborInfos[nCount].dist = HeMe.CreateVectFromArray(currIndex).Norm();
                    nCount++;
                }
            }
            while (MultiDim.IncrementIndex(currIndex, -2, 5));

            // Array.Sort is unstable, so offsets of equal length have no defined order among
            // themselves.
            Array.Sort(neighborInfos);

            if (!DoCalcInfoLut())
                mDimInf = null;
        }

        /// <summary>
        /// Breadth-first layering: seeds get 1, and each pass gives every unlabeled face neighbor
        /// (offset length 1) of a layer-L cell the value L+1.51 plus a small random jitter. It then
        /// subtracts 0.5/N (N = neighbor count) for every layer-L cell touching it, so cells next
        /// to more previous-layer cells sort earlier within their layer. Returns false when no cell
        /// has flag 0.
        /// </summary>
        bool DoCalcInfoLut()
        {
            int[] multiDimIndex = new int[mDimInf.InputDim];
            int nLutLength = mDimInf.CalcLutLength();
            int nHolesCount = 0;
            for (int i = 0; i < nLutLength; i++)
            {
                mDimInf[i] = new Vector(1);
                if (mDimFlag[i][0] == 0)
                {
                    mDimInf[i][0] = 1;
                    nHolesCount++;
                }
                // multiDimIndex is advanced in step with i; after the full pass it wraps back to
                // all zeros, which the next loop needs to start in sync.
                mDimData.IncrementIndex(multiDimIndex);
            }
            if (nHolesCount == 0)
                return false;
            // A fixed seed makes the jitter, and thus the fill order, repeatable.
            Random r = new Random(1);
            int layer = 1;

            // nHolesCount counts labeled cells; since face neighbors connect the whole grid, the
            // loop ends once every cell has a layer.
            while (nHolesCount < nLutLength)
            {
                for (int i = 0; i < nLutLength; i++)
                {
                    if ((mDimInf[i][0] >= layer) && (mDimInf[i][0] < layer + 1))
                        foreach (NeighborInfo v in neighborInfos)
                            if ((v.dist < 1.1) && (MultiDim.IsInRange(multiDimIndex, v.indexLowerLimit, v.indexUpperLimit)))
                            {
                                if (mDimInf[i + v.relativLinIndex][0] == 0)
                                {
                                    // With 124 neighbors in 3D the jitter is below 0.0033 and each
                                    // subtraction is about 0.004, so the value stays within [L+1,
                                    // L+2) and its integer part remains the layer.
                                    mDimInf[i + v.relativLinIndex][0] = (layer + 1.51 + (r.NextDouble() * 0.4) / neighborInfos.Length);
                                    nHolesCount++;
                                }
                                if (mDimInf[i + v.relativLinIndex][0] >= layer + 1)
                                    mDimInf[i + v.relativLinIndex][0] -= (0.5 / neighborInfos.Length);
                            }
                    mDimData.IncrementIndex(multiDimIndex);
                }
                layer++;
            }
            return true;
        }

        /// <summary>
        /// Visits non-seed cells in ascending layer value and replaces each with a weighted mean of
        /// neighbors from strictly lower layers, so only seeds or cells already filled in this pass
        /// contribute. Neighbors are taken in order of distance, stopping at the first new distance
        /// once more than 7 have contributed. Does nothing when no seed exists.
        /// </summary>
        public void DoFill(ProgressItem progress)
        {
            if (mDimInf == null)
                return;

            int n = mDimInf.CalcLutLength();
            progress.Maximum = n;

            // order cells by layer
            OrderdElement[] orderedArray = new OrderdElement[n];
            for (int i = 0; i < n; i++)
            {
                orderedArray[i].linIndex = i;
                orderedArray[i].layer = mDimInf[i][0];
            }
            Array.Sort(orderedArray);

            // fill holes
            for (int i = 0; i < n; i++)
            {
                // Seeds have layer exactly 1 and keep their data.
                if (orderedArray[i].layer < 2) continue;

                int linIndex1 = orderedArray[i].linIndex;
                int[] multiDimIndex = mDimInf.CalcMDimIndex(linIndex1);

                Vector tNew = new Vector(mDimData.Lut[0].Length, 0);
                double tNewW = 0;
                int nCount = 0;
                double lSmall = 0;
                foreach (NeighborInfo v in neighborInfos)
                {
                    // On reaching a new distance shell, stop if enough neighbors were gathered. In
                    // 3D the shells hold 6 offsets at distance 1, 12 at √2 and 8 at √3, so every
                    // qualifying neighbor of a started shell is used.
                    if (v.dist > lSmall + 0.00001)
                    {
                        if (nCount > 7) break;
                        lSmall = v.dist;
                    }
                    if (MultiDim.IsInRange(multiDimIndex, v.indexLowerLimit, v.indexUpperLimit))
                        if (mDimInf[linIndex1 + v.relativLinIndex][0] < Math.Floor(mDimInf[linIndex1][0]))
                        {
                            double w = WeightOfNeighborDoFill(v, multiDimIndex);
                            tNew += mDimData[linIndex1 + v.relativLinIndex] * w;
                            tNewW += w;
                            nCount++;
                        }

                }
                // A layer-L cell was labeled from a face neighbor of layer L−1, which is in range,
                // in the first shell and below floor(L), so at least one term is summed.
                tNew = tNew / tNewW;
                mDimData[linIndex1] = tNew;

                // Runs after each write so later cells weigh this filled value with up-to-date
                // derived data.
                PostTreatment(multiDimIndex);

                progress.Value = i;
                // Cancelling stops after the current cell, leaving later cells with their old
                // data.
                if (progress.IsCanceled)
                    break;
            }
        }

        protected abstract void PostTreatment(int[] mDimIndex);

        protected abstract double WeightOfNeighborDoFill(NeighborInfo neighbor, int[] mDimIndexHere);

        /// <summary>
        /// One smoothing pass: each cell becomes the weighted mean of itself (weight 1) and its
        /// face neighbors, read from a deep copy taken before the pass, so results do not depend on
        /// traversal order. A neighbor weight of 0 keeps that neighbor out of the mean.
        /// </summary>
        public void DoBlur3d(ProgressItem progress)
        {
            progress.Maximum = mDimData.CalcLutLength();
            MultiDim multiDim1 = HeMe.DeepObjectCopy(mDimData) as MultiDim;
            int[] multiDimIndex = new int[mDimData.InputDim];
            do
            {
                int linIndex1 = mDimData.CalcLinIndex(multiDimIndex);

                Vector t1 = mDimData.Lut[linIndex1] * 1;
                double w1 = 0;
                w1 += 1;
                foreach (NeighborInfo v in neighborInfos)
                {
                    if ((MultiDim.IsInRange(multiDimIndex, v.indexLowerLimit, v.indexUpperLimit))
                        && (v.dist < 1.1))
                    {
                        double w = WeightOfNeighborDoBlur3d(v, multiDimIndex);
                        t1 += multiDim1[linIndex1 + v.relativLinIndex] * w;
                        w1 += w;
                    }
                }
                // w1 is at least 1, so the division always has a nonzero divisor.
                mDimData[linIndex1] = t1 / w1;

                progress.Value++;
                if (progress.IsCanceled)
                    break;
            }
            while (mDimData.IncrementIndex(multiDimIndex));
        }

        protected abstract double WeightOfNeighborDoBlur3d(NeighborInfo neighbor, int[] mDimIndexHere);
    }

    //--------------------

    public class FillLabLut : FillMultiDim
    {
        /// <summary>
        /// Simulated Lab of the device values, set for seeds in the constructor and for each filled
        /// cell by PostTreatment; every neighbor DoFill weighs is a seed or an already filled cell,
        /// so its entry here is set.
        /// </summary>
        protected MultiDim mDimLabVal;
        private WelviMex.ProfilerBasic.IColorSim simObject;

        public FillLabLut(MultiDim mDimData, MultiDim mDimFlag, WelviMex.ProfilerBasic.IColorSim simObject)
            : base(mDimData, mDimFlag)
        {
            this.mDimLabVal = new MultiDim(mDimData.InputDim, mDimData.CountPerDim);
            this.simObject = simObject;
            // Without holes the base class clears mDimInf, and there is nothing to mark.
            for (int i = 0; i < (mDimInf?.CalcLutLength() ?? 0); i++)
            {
                // Seeds carry exactly 1 in mDimInf; only they are simulated here.
                if (mDimInf[i][0] == 1 /* fixed hole */)
                {
                    mDimLabVal[i] = simObject.SimulateLabAt(mDimData[i]);
                }
            }
        }

        /// <summary>
        /// Pushes a value in 0..1 away from 0.5 with fixed points 0, 0.5 and 1: 0.25 becomes
        /// 0.5·0.5^1.03 ≈ 0.245 and 0.75 becomes ≈ 0.755. Outside 0..1 the base of Math.Pow is
        /// negative and the result is NaN.
        /// </summary>
        double Extremalize(double d)
        {
            if (d < 0.5)
                return .5 * Math.Pow(d * 2, 1.03);
            else return 1 - .5 * Math.Pow((1 - d) * 2, 1.03);
        }

        /// <summary>
        /// Picks the channel nearest to 0 or 1 (distance below 0.5, else channel 0) and applies
        /// Extremalize to it four extra times, then once to every channel, so that channel moves
        /// furthest toward its bound. It then re-simulates Lab for the cell. Values are changed
        /// inside the stored vector.
        /// </summary>
        protected override void PostTreatment(int[] mDimIndex)
        {
            int n = mDimLabVal.CalcLinIndex(mDimIndex);
            {
                double lBest = 0.5;
                int nBest = 0;
                for (int i = 0; i < mDimData[n].Length; i++)
                {
                    double t = Math.Min(mDimData[n][i], 1 - mDimData[n][i]);
                    if (t < lBest)
                    {
                        lBest = t;
                        nBest = i;
                    }
                }
                mDimData[n][nBest] = Extremalize(mDimData[n][nBest]);
                mDimData[n][nBest] = Extremalize(mDimData[n][nBest]);
                mDimData[n][nBest] = Extremalize(mDimData[n][nBest]);
                mDimData[n][nBest] = Extremalize(mDimData[n][nBest]);
                for (int i = 0; i < mDimData[n].Length; i++)
                {
                    mDimData[n][i] = Extremalize(mDimData[n][i]);
                }
            }
            mDimLabVal[n] = simObject.SimulateLabAt(mDimData[n]);
        }

        /// <summary>
        /// Squared chroma a² + b².
        /// </summary>
        static double CSquareFromAB(Vector lab)
        {
            return lab[1] * lab[1] + lab[2] * lab[2];
        }

        /// <summary>
        /// Maps grid indices to Lab: L spans 0..100, and a and b span −128..128. With 17 points,
        /// {8, 8, 12} gives L 50, a 0, b 64.
        /// </summary>
        static public Vector CalcLabFromIndex(int[] mdimIndex, int countPerDim)
        {
            Vector vector = HeMe.CreateVectFromArray(mdimIndex) / (countPerDim - 1);
            vector[0] = vector[0] * 100;
            vector[1] = 256 * vector[1] - 128;
            vector[2] = 256 * vector[2] - 128;
            return vector;
        }

        protected virtual Vector CalcLabFromIndex(int[] mdimIndex)
        {
            return CalcLabFromIndex(mdimIndex, mDimLabVal.CountPerDim);
        }

        /// <summary>
        /// Inverse of CalcLabFromIndex with rounding and clamping to the grid; Math.Round rounds
        /// halves to even. Lab (50, 0, 64) with 17 points gives {8, 8, 12}.
        /// </summary>
        static public int[] QuantizeLabToIndex(Vector lab, int countPerDim)
        {
            int[] retVal = new int[3];
            retVal[0] = (int)Math.Round((lab[0] / 100) * (countPerDim - 1));
            retVal[1] = (int)Math.Round(((lab[1] + 128) / 256) * (countPerDim - 1));
            retVal[2] = (int)Math.Round(((lab[2] + 128) / 256) * (countPerDim - 1));
            for (int i = 0; i < 3; i++)
                retVal[i] = HeMe.Bound(retVal[i], 0, countPerDim - 1);
            return retVal;
        }

        /// <summary>
        /// Weights by how far the neighbor's simulated Lab is from this cell's target coordinates.
        /// ΔL, ΔC and ΔH are divided by the grid step in a/b units, ΔL is halved, ΔC is scaled by
        /// 0.1, and the sum goes through exp(−x). Example with 17 points (step 16): ΔL 8, ΔC 10, ΔH
        /// 4 give 0.25 + 0.0625 + 0.25 = 0.5625 and a weight of about 0.57.
        /// </summary>
        protected override double WeightOfNeighborDoFill(NeighborInfo neighbor, int[] mDimIndexHere)
        {
            int n = mDimLabVal.CalcLinIndex(mDimIndexHere);
            Vector lab1 = CalcLabFromIndex(mDimIndexHere);
            Vector lab2 = mDimLabVal[n + neighbor.relativLinIndex];

            Vector diffSquareLCh;
            bool secondCHigher;

            CalcDiffLch(lab1, lab2, out diffSquareLCh, out secondCHigher);

            // Integer division: with 18 points, 256/17 truncates to 15.
            double max = 256 / (mDimLabVal.CountPerDim - 1);
            diffSquareLCh /= max;

            diffSquareLCh[0] *= 0.5;
            if (secondCHigher)
                diffSquareLCh[1] *= 0.1;
            else
                diffSquareLCh[1] *= 0.1;

            return Math.Exp(-diffSquareLCh.Sum());
        }

        /// <summary>
        /// Returns absolute differences of lightness and chroma, and a hue distance √(Δa² + Δb² −
        /// ΔC²). The 0.000001 keeps the root's argument positive when rounding would make it
        /// slightly negative, so the hue term is at least 0.001. Example: (50,3,4) against (50,0,5)
        /// gives ΔC 0 and ΔH √10 ≈ 3.16.
        /// </summary>
        static public void CalcDiffLch(Vector lab1, Vector lab2, out Vector diffSquareLCh, out bool secondCHigher)
        {
            diffSquareLCh = new Vector(3, 0);

            double c0 = Math.Sqrt(CSquareFromAB(lab1));
            double c1 = Math.Sqrt(CSquareFromAB(lab2));
            diffSquareLCh[0] = Math.Abs(lab1[0] - lab2[0]);
            diffSquareLCh[1] = Math.Abs(c0 - c1);
            diffSquareLCh[2] = Math.Sqrt(CSquareFromAB(lab1 - lab2) - (c0 - c1) * (c0 - c1) + 0.000001);

            secondCHigher = (c1 > c0);
        }

        /// <summary>
        /// Neighbor weight falls with squared distance, and the blur passes only distance-1
        /// neighbors. On the axis where indices 1 and 2 equal countPerDim/2, which maps to a = b =
        /// 0 for an odd point count, only neighbors along dimension 0 count. The axis end points
        /// get no neighbors, so DoBlur3d leaves them unchanged.
        /// </summary>
        protected override double WeightOfNeighborDoBlur3d(NeighborInfo neighbor, int[] mDimIndexHere)
        {
            double wn = MySettings.blurWeightNeighbor / neighbor.dist / neighbor.dist;

            if ((mDimIndexHere[1] == mDimInf.CountPerDim / 2) && (mDimIndexHere[2] == mDimInf.CountPerDim / 2))
            {
                if ((neighbor.relativIndex[1] != 0) || (neighbor.relativIndex[2] != 0))
                    wn = 0;

                if ((mDimIndexHere[0] == mDimInf.CountPerDim - 1) || mDimIndexHere[0] == 0)
                    wn = 0;
            }

            return wn;
        }

        public WelviMex.ProfilerBasic.IColorSim SimObject
        {
            get
            {
                return simObject;
            }
        }
    }

    //--------------------

    public class FillLabLutMunsell : FillLabLut
    {
        private WelviMex.ProfilerBasic.MunselSim munsellSim;

        public FillLabLutMunsell(MultiDim mDimData, MultiDim mDimFlag, WelviMex.ProfilerBasic.MunselSim munsellSim)
            : base(mDimData, mDimFlag, munsellSim)
        {
            this.munsellSim = munsellSim;
        }

        /// <summary>
        /// Converts the grid's Lab target with LabToMunsell, which changes what
        /// WeightOfNeighborDoFill compares against the simulated values; the static
        /// CalcLabFromIndex and QuantizeLabToIndex are unaffected.
        /// </summary>
        protected override Vector CalcLabFromIndex(int[] mdimIndex)
        {
            Vector vector = base.CalcLabFromIndex(mdimIndex);
            return munsellSim.LabToMunsell(vector);
        }
    }

    //--------------------

    public class ProgressItem
    {
        /// <summary>
        /// Scale of a parent progress display onto which Value is projected.
        /// </summary>
        private int parentMaximum;
        private int parentValue;
        private int parentValueLast;

        private int maximum;
        /// <summary>
        /// volatile so a thread reading progress or setting IsCanceled sees the latest write
        /// without locking.
        /// </summary>
        private volatile int value;
        private volatile bool isCanceled;

        public ProgressItem(int parentMaximum)
        {
            this.parentMaximum = parentMaximum;
        }

        public int ParentMaximum
        {
            get { return parentMaximum; }
        }

        public int ParentValue
        {
            get { return parentValue; }
        }

        public int Maximum
        {
            get { return maximum; }
            set { maximum = value; }
        }

        /// <summary>
        /// Projects Value onto the parent scale with integer math: parent maximum 100, Maximum 4913
        /// and value 2457 give 245700 / 4913 = 50. Maximum must be set to a nonzero value first, or
        /// the division throws DivideByZeroException.
        /// </summary>
        public int Value
        {
            get { return value; }
            set
            {
                this.value = value;
                int parentValueNew = ParentMaximum * value / Maximum;
                if (parentValueNew != parentValueLast)
                {
                    parentValueLast = parentValueNew;
                    parentValue = parentValueNew;
                }
            }
        }

        public bool IsCanceled
        {
            get { return isCanceled; }
            set { isCanceled = value; }
        }

    }
    static public class ExtensionHelper
    {
        /// <summary>
        /// Sets a backing field and raises PropertyChanged with the calling member's name only when
        /// the value differs under the given or default comparer, and returns whether it changed.
        /// As an extension method it can be called on a null handler, in which case only the field
        /// is updated.
        /// </summary>
        public static bool ChangeProperty<T>(this PropertyChangedEventHandler propertyChanged, ref T field, T value, object sender, IEqualityComparer<T> comparer = null, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (comparer == null) comparer = EqualityComparer<T>.Default;
            if (comparer.Equals(field, value)) return false; // short-circuit
            field = value;
            if (propertyChanged != null)
            {
                propertyChanged(sender, new PropertyChangedEventArgs(propertyName));
            }
            return true;
        }
    }
}
