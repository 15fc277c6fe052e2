using System;
using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using WelviMex.Basic;

namespace WelviMex.ProfilerBasic
{
    /// <summary>
    /// used to create a ColorChecker.
    /// Elements:
    ///    - Structure with patches, layout calculation
    /// Use:
    ///  1) Define and print
    ///    - Add Patches and call FinalizePatches
    ///    - Either print or register bitmap to write it
    ///  2) Read and evaluate,
    ///     - Read bitmap (BasicBitmap is ready only)
    ///     - find positions in all patches
    ///     - call MeasureChart to set the measured values of all patches
    ///     - Profile
    /// </summary>

    [Serializable()]
    public class EdlChart : EdlObject, IChartLayoutInfo
    {
        enmChartLayout layout;                 //Layout saved, needed for printing and measuring

        bool layoutDefined = false;         //derived layout values can be recalculated after serialization
        int rows;
        int columns;
        int nPerDim;                    // only for evaluation, not drawn

        int nWhiteGrid = 5;
        int baseRow = 1;
        int baseCol = 1;

        // this is also color calculation profile. => very conservative, only patches are contained whose values are known correctly!

        List<ChartPatch> patches = new List<ChartPatch>();

        //
        // LayoutDefinition
        //

        public EdlChart()
        {
        }

        public bool IsLayoutDefined
        {
            get { return layoutDefined; }
        }

        /// <summary>
        /// create a bitmap from this color chart.
        /// </summary>
        public LBBitmap CreateBitmap(string fileNameInTitle)
        {
            // The layout must exist before drawing, because patch rows and columns and the grid
            // size come from it.
            FinalizeLayout();

            int dpi = 150;

            int longDim = 9 * dpi;

            // The CD layout has no title band; other layouts reserve half an inch (75 rows at 150
            // dpi) for two text lines.
            int titleRows = (layout == enmChartLayout.eCD) ? 0 : (int)(.5 * dpi);

            int nRows2 = titleRows / 2;
            int titleSize = (int)(.66f * nRows2);

            int maxTitleLength = 100;

            // Patches are square, with the width derived from a 9 inch long side; at 150 dpi this
            // is 1350 pixels, so with 30 columns each patch is 45 pixels.
            int nPixPerPatchX = longDim / columns;
            int nPixPerPatchY = nPixPerPatchX;
            
            LBBitmap bmp = new LBBitmap( columns * nPixPerPatchX, rows * nPixPerPatchY + titleRows);
            bmp.SetResolution(dpi, dpi);

            // Paint the whole page white first so that any grid cell without a patch prints as
            // white paper.
            bmp.FillRectangle(HeMe.NewVect3(1, 1, 1), 0, 0, bmp.Width, bmp.Height);

            foreach( ChartPatch patch in patches)
            {
                DrawOnePatch(patch, nPixPerPatchX, nPixPerPatchY, titleRows, bmp);
            }

            string sTitle = "colymp      " + string.Format(Basic.Properties.Resources.CalibrationPrint, DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString());

            if (layout != enmChartLayout.eCD)
            {
                bmp.DrawString(sTitle, 0, 0, titleSize);
                bmp.DrawString(HeMe.ShortenPath(fileNameInTitle, maxTitleLength), 0, nRows2, titleSize);
            }

            return bmp;

        }

        public void FinalizeLayout()
        {
            // This runs only once per layout; AddPatch clears the flag so the layout is recomputed
            // after any change, from the added patches alone: the white, fill and black patches of
            // an earlier layout are dropped and every added patch is placed anew.
            if (!layoutDefined)
            {
                patches.RemoveAll(patch => patch.PatchType != ChartPatchType.Normal);
                patches.ForEach(patch => { patch.Row = int.MaxValue; patch.Column = int.MaxValue; });
                // layout
                double fillFactor = 1;
                int nPatches = patches.Count;
                // The white grid is at most 5 per side and never denser than about half the square
                // root of the patch count, with a minimum of 2; 100 patches give min(5, 5) = 5.
                int minWhiteGrid = Math.Max((int)(Math.Sqrt(nPatches) / 2), 2);
                nWhiteGrid = Math.Min(nWhiteGrid, minWhiteGrid);
                switch (layout)
                {
                    case enmChartLayout.eLegacy:
                        baseRow = 1;
                        baseCol = 1;
                        fillFactor = 2.0 / 3.0;
                        break;

                    case enmChartLayout.eCD:
                        // for CD calib we need at least a rim
                        baseRow = 0;
                        baseCol = 0;
                        fillFactor = 1.0;
                        nWhiteGrid = 6;
                        // Inflating the count enlarges the square so the ring between radius .33
                        // and .93 still has room for all the patches.
                        nPatches = (int)(nPatches * 1.7);   // to avoid white huge distance between black from sep (e.g. strong green)
                        break;

                    default:
                        break;
                }

                // The white grid points count as patches when sizing the chart.
                nPatches += nWhiteGrid * nWhiteGrid;       //always add white
                // add for white calibration grid

                columns = (int)(Math.Sqrt(nPatches - 1) / Math.Sqrt(fillFactor)) + 1;
                switch (layout)
                {
                    case enmChartLayout.eLegacy:
                        // This is a ceiling division, so a partly used last row still counts: 64
                        // patches over 10 columns give 7 rows.
                        rows = (nPatches + columns - 1) / columns;        // +columns -1  unused additional cell, force square
                        break;

                    case enmChartLayout.eCD:
                        rows = columns;
                        break;

                    default:
                        break;
                }

                // baseRow and baseCol add a leading row and column outside the patch area, used
                // for the black rim in the legacy layout.
                columns += baseCol;
                rows += baseRow;

                // busy grid => flags which grid points are already used
                bool[,] busyGrid = new bool[columns, rows];

                if (layout == enmChartLayout.eCD)
                {
                    // check all candidate gridpoints if they are inside or outside of the usable ring
                    for (int jCol = 0; jCol < columns; jCol++)
                    {
                        for (int iRow = 0; iRow < rows; iRow++)
                        {
                            // relative distance of this pos from the chart center
                            double radius = Math.Sqrt(Math.Pow(jCol + .5 - columns / 2.0, 2.0) + Math.Pow(iRow + .5 - rows / 2.0, 2.0)) / (columns / 2.0);
                            // Only cells whose centre lies in the ring between 33% and 93% of the
                            // half width stay free; the centre and the corners are marked busy and
                            // never printed.
                            if (radius > .93 || radius < .33)
                            {
                                busyGrid[jCol, iRow] = true;
                            }
                        }
                    }
                }

                // define white calib grid
                //
                for (int jPatchCol = 0; jPatchCol < nWhiteGrid; jPatchCol++)
                {
                    for (int iPatchRow = 0; iPatchRow < nWhiteGrid; iPatchRow++)
                    {
                        ChartPatch patch = new ChartPatch();
                        // White patches are spread evenly from the first to the last usable column
                        // and row; this needs nWhiteGrid of at least 2, otherwise the division is
                        // by zero.
                        patch.Column = (int)((jPatchCol * (columns - baseCol - 1) + .5) / (nWhiteGrid - 1)) + baseCol;
                        patch.Row = (int)((iPatchRow * (rows - baseRow - 1) + .5) / (nWhiteGrid - 1)) + baseRow;

                        patch.PatchType = ChartPatchType.White;
                        patch.PrintRGB = new Vector(3, 1);
                        // A white point that falls on a busy cell, for example outside the CD
                        // ring, is dropped, so fewer than nWhiteGrid squared white patches can
                        // exist.
                        if ( !busyGrid[patch.Column, patch.Row])
                        {
                            patches.Add(patch);
                            busyGrid[patch.Column, patch.Row] = true;
                        }
                    }
                }

                // add black patches on a rim to have them measured
                switch (layout)
                {
                    case enmChartLayout.eLegacy:
                        // Black patches go on every second cell of row 0 and column 0, which are
                        // the base row and column outside the patch area.
                        for (int iRow = 0; iRow < rows; iRow += 2)
                            AddBlackPatch(0, iRow, busyGrid);
                        for (int jCol = 0; jCol < columns; jCol += 2)
                            AddBlackPatch(jCol, 0, busyGrid);
                        break;

                    case enmChartLayout.eCD:
                        break;

                    default:
                        break;
                }

                // check reading risk
                int freePoints = busyGrid.Cast<bool>().Where(isBusy => !isBusy).Count();
                int nPatchesMeas = AllPatchesMeasurement().Count();
                // Every measurable patch needs its own free cell; this check must come before the
                // fill loop, which assumes there is room.
                if ( freePoints < nPatchesMeas)
                {
                    throw new Exception(Basic.Properties.Resources.Error_ChartParameterConflict);
                }

                // Fill empty places with white
                //
                if ( layout != enmChartLayout.eCD)
                    for (; nPatches < (columns - baseCol) * (rows - baseRow); nPatches++)
                    {
                        // The int.MaxValue position marks these as not yet placed, so the
                        // placement loop below picks them up.
                        ChartPatch patch = new ChartPatch(int.MaxValue);
                        patch.PatchType = ChartPatchType.FillWhite;
                        patch.PrintRGB = new Vector(3, 1);
                        // will be filled later
                        patches.Add(patch);
                    }

                // The sort sets which unplaced patch lands in which free cell; placement then
                // fills free cells row by row in that order.
                patches.Sort();

                // now we have the correct patch layout, however some positions inside chart should still be free
                //
                int iPatch = 0;
                for (int iRow = baseRow; iRow < rows; iRow++)
                {
                    for (int jCol = baseCol; jCol < columns; jCol++)
                    {
                        if (!busyGrid[jCol, iRow])  // free chart location
                        {
                            // iPatch is never reset, so each unplaced patch is taken once and the
                            // scan continues from where the last free cell stopped.
                            for (; iPatch < patches.Count; iPatch++)
                            {
                                ChartPatch patch = patches[iPatch];
                                if (patch.Column == int.MaxValue || patch.Row == int.MaxValue)
                                {
                                    patch.Row = iRow;
                                    patch.Column = jCol;
                                    busyGrid[jCol, iRow] = true;
                                    iPatch++;
                                    break;
                                }
                            }
                        }
                    }
                }

                layoutDefined = true;
            }
        }

        void AddBlackPatch(int iCol, int iRow, bool[,] busyGrid)
        {
            ChartPatch patch = new ChartPatch(int.MaxValue);
            // Black rim patches share the FillWhite type, so they are neither measured as normal
            // patches nor used as white references.
            patch.PatchType = ChartPatchType.FillWhite;
            patch.Column = iCol;
            patch.Row = iRow;
            patch.PrintRGB = new Vector(3, 0);
            if (!busyGrid[iCol, iRow])
            {
                patches.Add(patch);
                busyGrid[iCol, iRow] = true;
            }
        }

        void DrawOnePatch(ChartPatch patch, int nPixPerPatchX, int nPixPerPatchY, int nPixelRowsTitle, LBBitmap bmp)
        {
            bmp.FillRectangle(patch.PrintRGB, patch.Column * nPixPerPatchX, patch.Row * nPixPerPatchY + nPixelRowsTitle, nPixPerPatchX, nPixPerPatchY);
        }

        // is called with the full value whitepoint first,
        // later the measuredVals are overloaded by the calibrated values
        //
        public Vector MeasureWhitePatches(LBBitmap bmp, double relFielSize, Morphing morph)
        {
            //
            // First pass: Measure white fields, find reference white point
            //
            // init with zero of white measurement
            Vector whitePoint = new Vector(new double[] { 0, 0, 0 });

            foreach (ChartPatch patch in AllPatches(ChartPatchType.White))
            {
                if (patch.PatchType == ChartPatchType.White)
                {
                    // average patch area 
                    patch.MeasureRGB = ExtractOnePatch(bmp, CalcCorners(patch.Row, patch.Column, relFielSize), morph);

                    // calc. white reference val as the max of this
                    Vector srgbVal = ColorCalc.SrgbToXYZ(patch.MeasureRGB);
                    // The brightest white by Y is taken as the reference, so all gains later are 1
                    // or higher.
                    if (srgbVal[1] > whitePoint[1])
                        whitePoint = srgbVal;
                }
            }
            return whitePoint;
        }

        public void MeasureChart(LBBitmap bmp, double relFielSize, Morphing morph, ProgressItem progressItem, ColorCalcRGBToXYZ rgb2xyz)
        {
            //
            // First pass: Measure white fields, find reference white point
            //
            MultiDim wm = new MultiDim(2, nWhiteGrid);       //we can reuse this space for Checker2D

            Vector whitePoint = MeasureWhitePatches(bmp, relFielSize, morph);

            //
            // Second pass: Build interpolation grid for one channel Checker2D
            //

            Vector position01 = new Vector(2);

            double[] workXYZ = new double[3];
            foreach (ChartPatch patch in AllPatches(ChartPatchType.White))
            {
                rgb2xyz.DoRGBToXYZ((double[])patch.MeasureRGB, workXYZ);
                Vector vResponse = new Vector( workXYZ);
                // vResponse will not be normalized => more reliable white areas will boost the result
                CalcPos01FromRowCol(position01, patch);
                // Each white grid cell stores the per-channel gain that brings its measured XYZ up
                // to the brightest white; a white at half the reference brightness gets a gain of
                // 2.
                wm[wm.QuantizeToGridRound(position01)] = whitePoint.ArrayDivide(vResponse);
            }

            //
            // extrapolate
            //
            MultiDim whiteSupport = new MultiDim(2, wm.CountPerDim);
            // Cells with no white patch get support 1 and a zero value so that FillIsotropic fills
            // them in from the measured neighbours.
            for (int i = 0; i < wm.Lut.Count(); i++)
            {
                if (wm[i] == null)
                {
                    wm[i] = new Vector( new double [] {0,0,0});
                    whiteSupport[i] = new Vector(1, 1);
                }
                else
                    whiteSupport[i] = new Vector(1, 0);
            }

            FillIsotropic fillWhiteMask = new FillIsotropic(wm, whiteSupport);
            ProgressItem pi = new ProgressItem(100);
            fillWhiteMask.DoFill(pi);

            // 
            // Third pass: Evaluate complete chart with modified interpolation grid
            //

            // start with evaluation of calibrated value
            // uses absolute lightness from above
            //
            progressItem.Maximum = AllPatches(ChartPatchType.Normal).Count();
            // measure the normal patches and correct them with the interpolated white scaling
            foreach (ChartPatch patch in AllPatches(ChartPatchType.Normal))
            {
                Vector srgbVal = ExtractOnePatch(bmp, CalcCorners(patch.Row, patch.Column, relFielSize), morph);

                // interpolate white scaling value and Checker2D value
                // Checker2D value is 0.xx for very dark areas! => white*0.xx is very small

                rgb2xyz.DoRGBToXYZ((double[])srgbVal, workXYZ);
                Vector vResponse = new Vector(workXYZ);

                CalcPos01FromRowCol(position01, patch);
                // Each normal patch is scaled by the lighting gain interpolated at its chart
                // position, which evens out uneven lighting.
                vResponse.ArrayMultiplyInplace(wm.CalcInterpol(position01));
                patch.MeasureRGB = ColorCalc.XyzToSrgb(vResponse);

                // Cancelling leaves the remaining patches with their old measured values.
                progressItem.Value++;
                if (progressItem.IsCanceled)
                    return;
            }
        }

        void CalcPos01FromRowCol(Vector posPatch, ChartPatch wp)
        {
            // Maps the patch area from 0 to 1 so the first and last usable column or row fall on
            // the white grid edges; this needs more than one usable column and row.
            posPatch[0] = (double)(wp.Column - baseCol) / ((double)columns - baseCol - 1);
            posPatch[1] = (double)(wp.Row - baseRow) / ((double)rows - baseRow - 1);
        }

        static Vector ExtractOnePatch(LBBitmap bmp, Vector[] outline, Morphing morph)
        {
            Vector[] outlineImage = new Vector[outline.Length];
            for (int i = 0; i < outline.Length; i++)
            {
                outlineImage[i] = morph.OrigToMorphed(outline[i]);
                outlineImage[i][0] *= bmp.Width;
                outlineImage[i][1] *= bmp.Height;
            }
            // xinc, yinc to indexation of image run are = (1,0) or (0, 1)
            //
            // the windows are pixel staring at the rect coordinate 0,0 extending to the right top in .net
            // we assume that the prints had been aligned to window pixel, i.e. that the posters upper left is (0,0)
            //
            int min = Int32.MaxValue;
            int max = Int32.MinValue;
            foreach (Vector p in outlineImage)
            {
                // Only whole pixel rows inside the outline are sampled, so partly covered edge
                // rows are left out.
                min = Math.Min(min, (int)Math.Ceiling(p[1]));
                max = Math.Max(max, (int)Math.Floor(p[1]));
            }
            Vector valSum = new Vector(3);
            double pixelCnt = 0;
            // for each line y
            for (int y = min; y <= max; y++)
            {
                double xStart = 0;
                double xEnd = 0;
                if (HeMe.Intersects(outlineImage, y, ref xStart, ref xEnd))
                {
                    // create hist
                    for (int x = (int)Math.Ceiling(xStart); x <= (int)Math.Floor(xEnd); x++)
                    {
                        valSum += bmp.GetPixel(x, y);
                        pixelCnt++;
                    }
                }
            }
            // If the outline covers no pixel, pixelCnt is 0 and the result is NaN.
            valSum.ScaleInplace(1.0 / pixelCnt);
            return valSum;
        }

        public void AddPatch(ChartPatch patch)
        {
            patches.Add(patch);
            layoutDefined = false;
        }

        /// <summary>
        /// generate patches with constant RGB change.
        /// </summary>
        public void AddPatchGradient(ChartPatch from, ChartPatch to, int nCount)
        {
            // contains 0..1 val in javascript like RGB (not sRGB)
            Vector increment = (to.PrintRGB - from.PrintRGB) / (nCount-1);
            for( int i = 0; i < nCount; i++)
            {
                ChartPatch patch = new ChartPatch();
                patch.PrintRGB = from.PrintRGB + increment * i;
                AddPatch(patch);
            }
        }
        
        /// <summary>
        /// generate patches with constant XYZ change.
        /// </summary>
        public void AddPatchGradientXYZ(ChartPatch from, ChartPatch to, int nCount)
        {
            // contains 0..1 val in javascript like RGB (not sRGB)
            Vector xyzStart = ColorCalc.SrgbToXYZ(from.PrintRGB);
            Vector xyzEnd = ColorCalc.SrgbToXYZ(to.PrintRGB);
            Vector increment = (xyzEnd - xyzStart) / (nCount-1);
            for( int i = 0; i < nCount; i++)
            {
                ChartPatch patch = new ChartPatch();
                patch.PrintRGB = ColorCalc.XyzToSrgb(xyzStart + increment * i);
                AddPatch(patch);
            }
        }
        
        /// <summary>
        /// generate patches with constant LAB change.
        /// </summary>
        public void AddPatchGradientLAB(ChartPatch from, ChartPatch to, int nCount)
        {
            ColorCalcLab labCalc = new ColorCalcLab(new WhitePoint(WhitePoint.WPType.D65White).Xyz);
            // contains 0..1 val in javascript like RGB (not sRGB)
            Vector labStart = labCalc.XyzToLab(ColorCalc.SrgbToXYZ(from.PrintRGB));
            Vector labEnd = labCalc.XyzToLab(ColorCalc.SrgbToXYZ(to.PrintRGB));
            Vector labIncrement = (labEnd - labStart) / (nCount - 1);
            for (int i = 0; i < nCount; i++)
            {
                ChartPatch patch = new ChartPatch();
                patch.PrintRGB = ColorCalc.XyzToSrgb(labCalc.LabToXyz(labStart + labIncrement * i));
                AddPatch(patch);
            }
        }

        Vector[] CalcCorners(int iRow, int iCol, double relSize)
        {
            return ChartPatch.GetCorners( relSize /columns, relSize /rows, (iCol + .5) / columns, (iRow + .5) / rows);
        }

        ChartPatchLayoutInfo GenPatchInfo(double relSize, ChartPatch item)
        {
            return new ChartPatchLayoutInfo(item, CalcCorners(item.Row, item.Column, relSize), CalcCorners(item.Row, item.Column, relSize * .5)); ;
        }

        public IEnumerable<ChartPatchLayoutInfo> AllPatchesLayout(double relSize)
        { 
            foreach (ChartPatch item in patches)
            {
                yield return GenPatchInfo(relSize, item);
            }
        }

        public IEnumerable<IChartPatchRead> AllPatchesMeasurement()
        {
            foreach (ChartPatch item in AllPatches(ChartPatchType.Normal))
            {
                yield return item;
            }
        }

        public IEnumerable<ChartPatch> AllPatches(ChartPatchType filter)
        {
            foreach( ChartPatch cp in patches)
            {
                if (cp.PatchType == filter)             // only patches of the requested type
                    yield return cp;
            }
        }

        public int NPerDim { get { return nPerDim; } }

        public void CreateEquiRGBLayout(int nPerDim)
        {
            this.nPerDim = nPerDim;
            patches.Clear();
            // A fixed seed keeps the patch order, and so the printed chart, the same on every run,
            // so a chart printed earlier can be read back.
            Random rand = new Random(0);
            // nPerDim must be at least 2; 5 per dimension gives steps of 0.25 and 125 patches.
            double step = 1.0 / (nPerDim - 1);
            int n = 0;
            for (int i = 0; i < nPerDim; i++)
            {
                for (int j = 0; j < nPerDim; j++)
                {
                    for (int k = 0; k < nPerDim; k++)
                    {
                        ChartPatch patch = new ChartPatch(rand.Next());
                        n++;
                        patch.PrintRGB = HeMe.NewVect3(i * step, j * step, k * step);
                        AddPatch(patch);
                    }
                }
            }
            FinalizeLayout();
        }

        public void CreateSpecialLayout(int nWhite, int nCols, int nRows)
        {
            patches.Clear();
            columns = nCols;
            rows = nRows;
            nWhiteGrid = nWhite;
            baseRow = 0;
            baseCol = 0;

            // busy grid => flags which grid points are already used
            bool[,] busyGrid = new bool[columns, rows];

            // define white calib grid
            //
            for (int jPatchCol = 0; jPatchCol < nWhiteGrid; jPatchCol++)
            {
                for (int iPatchRow = 0; iPatchRow < nWhiteGrid; iPatchRow++)
                {
                    ChartPatch patch = new ChartPatch();
                    if (nWhiteGrid != 5)
                    {
                        // The layout is taken as given with no base row or column, and white
                        // points that land on the same cell are added twice.
                        patch.Column = (int)((jPatchCol * (columns - 1) + .5) / (nWhiteGrid - 1));
                        patch.Row = (int)((iPatchRow * (rows - 1) + .5) / (nWhiteGrid - 1));
                    }
                    else
                    {
                        // For a 5 by 5 white grid the rounding offset is a whole 1 instead of .5
                        // before dividing by 4.
                        patch.Column = (jPatchCol * (columns - 1) + 1) / (nWhiteGrid - 1);
                        patch.Row = (iPatchRow * (rows - 1) + 1) / (nWhiteGrid - 1);
                    }

                    patch.PatchType = ChartPatchType.White;
                    patch.PrintRGB = new Vector(3, 1);
                    patches.Add(patch);
                    busyGrid[patch.Column, patch.Row] = true;
                }
            }

            // merge all other patches the topdown order
            for (int iRow = 0; iRow < rows; iRow++)
            {
                for (int jCol = 0; jCol < columns; jCol++)
                {
                    if (!busyGrid[jCol, iRow])
                    {
                        ChartPatch patch = new ChartPatch();
                        patch.PatchType = ChartPatchType.Normal;
                        patch.Column = jCol;
                        patch.Row = iRow;
                        patch.PrintRGB = new Vector(3, 0.7);

                        patches.Add(patch);
                        busyGrid[jCol, iRow] = true;
                    }
                }
            }
            // This skips FinalizeLayout, so no rim, no ring and no conflict check are applied.
            layoutDefined = true;
        }

    }      // end of class 
}
