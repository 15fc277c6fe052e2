/*
 * Represents one patch of a color chart: its index, type, the RGB printed and the RGB measured,
 * plus optional row and column. Patches sort by index through IComparable. GetCorners gives the
 * four corners of an axis-aligned rectangle around a center point, for layout.
 */
using System;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using WelviMex.Basic;

namespace WelviMex.ProfilerBasic
{
    [Serializable()]
    public class ChartPatch : WelviMex.Basic.EdlObject, IChartPatchRead, IComparable
    {
        int index;
        ChartPatchType patchType;
        /// <summary>
        /// Both color vectors start with 3 elements, one per RGB channel.
        /// </summary>
        Vector printRGB = new Vector(3);
        Vector measureRGB = new Vector(3);
        /// <summary>
        /// Both stay at int.MaxValue until set.
        /// </summary>
        int row = int.MaxValue, column = int.MaxValue;            //just for data exchange. HINT: parsed lines from file are already the whole strings.

        public ChartPatch() { }
        public ChartPatch(int index)
        {
            this.index = index;
        }

        public Vector PrintRGB
        {
            get { return printRGB; }
            set { printRGB = value; }
        }
        public Vector MeasureRGB
        {
            get { return measureRGB; }
            set { measureRGB = value; }
        }
        public ChartPatchType PatchType
        {
            get { return patchType; }
            set { patchType = value; }
        }
        public int Row
        {
            get { return row; }
            set { row = value; }
        }
        public int Column
        {
            get { return column; }
            set { column = value; }
        }
        public int Index
        {
            get { return index; }
            set { index = value; }
        }

        /// <summary>
        /// Returns the corners in the order (-,-), (-,+), (+,+), (+,-) relative to the center. For
        /// example, size 2 by 4 at (10,10) gives (9,8), (9,12), (11,12), (11,8).
        /// </summary>
        public static Vector[] GetCorners(double sizeX, double sizeY, double centerX, double centerY)
        {
            double halfX = .5 * sizeX;
            double halfY = .5 * sizeY;
            return new Vector[]{
                HeMe.NewVect2(centerX - halfX, centerY - halfY),
                HeMe.NewVect2(centerX - halfX, centerY + halfY),
                HeMe.NewVect2(centerX + halfX, centerY + halfY),
                HeMe.NewVect2(centerX + halfX, centerY - halfY)
            };
        }

        /// <summary>
        /// Tab-separated label and value pairs; the type value follows the word Type directly.
        /// </summary>
        public override String ToString()
        {
            return string.Format("Print\t{0}\tMeasure\t{1}\tRow\t{2}\tCol\t{3}\tType{4}",
                WelviMex.Basic.HeMe.ToStringPlain(printRGB),
                WelviMex.Basic.HeMe.ToStringPlain(MeasureRGB),
                Row,
                Column,
                patchType
                );

        }

        #region IComparable Members

        /// <summary>
        /// Orders by index only; a null or non-ChartPatch argument compares as equal (0) instead of
        /// throwing.
        /// </summary>
        public int CompareTo(object obj)
        {
            ChartPatch other = obj as ChartPatch;
            if (other != null)
            {
                return index.CompareTo(other.index);
            }
            else
                return 0;
        }

        #endregion
    }
}
