/*
 * Runs an Eto dialog in which the user fits a Morphing grid onto an image. Grid nodes live in the
 * unit square and scaleToG maps them to bitmap pixels. Every edit (dragging one node or the whole
 * grid, rotating, scaling, changing precision) first snapshots the grid into morphPrevious for a
 * one-step undo, then calls ProvokeDraw. ProvokeDraw cancels any draw in progress and repaints,
 * under drawLock, the image, the red grid and the chart's patch outlines mapped through the
 * morphing. Mouse and key handlers share modifier flags and two action fields, the running drag
 * and the action the pointer would start, which also drive the cursor and the radio list. Zooming
 * needs the scale set up by ZoomFit, and closing without OK after changes asks first and then
 * restores the constructor's deep copy.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


using Eto.Forms;
using Eto.Drawing;

using MathNet.Numerics.LinearAlgebra;

using WelviMex.Common;
using WelviMex.Basic;
using WelviMex.ProfilerBasic;
using AppKit;


namespace WelviMex.Profiler
{
    /// <summary>
    /// Morphing
    /// </summary>
    public class  FormEtoMorphing : Dialog

    {
        /// <summary>
        /// Base zoom that fits the whole image into the scroll panel, set by ZoomFit; the zoom
        /// slider's power of 1.15 is multiplied onto it.
        /// </summary>
        private double zoomFact = 1;
        private NSCursor fineCrossCursor = new NSCursor();
        private NSCursor fineGridcCursor = new NSCursor();
        private NSCursor gridCursor = new NSCursor();
        private NSCursor crossCursor = new NSCursor();
        private NSCursor handPanCursor = new NSCursor();
        /// <summary>
        /// Maps unit-square grid coordinates to bitmap pixels and back. It stores the size minus
        /// one so that 1.0 lands on the last pixel: for an 801 by 601 bitmap, (0.5, 0.25) becomes
        /// (400, 150) after rounding, and PointToVect turns (400, 150) back into (0.5, 0.25).
        /// </summary>
        private class scaleToG
        {
            private int width;
            private int height;
            private int baseX;
            private int baseY;
            public scaleToG(int width, int height)
            {
                // Clamped to at least 1 so PointToVect never divides by zero for a one-pixel or
                // empty size.
                this.width = Math.Max(width - 1, 1);
                this.height = Math.Max(height - 1, 1);
            }
            internal  Point VectToPoint(Vector v)
            {
                // Adding 0.5 before the integer cast rounds to the nearest pixel for non-negative
                // coordinates.
                return new Point((int)(width * v[0] + 0.5) + baseX, (int)(height * v[1] + 0.5) + baseY);
            }
            internal Vector PointToVect(PointF p)
            {
                return new Vector(2)
                {
                    [0] = (double)(p.X - baseX) / (double)width,
                    [1] = (double)(p.Y - baseY) / (double)height,
                };
            }

 
        }

        Bitmap drawBmp;
        /// <summary>
        /// Half the side of a node handle in pixels: nodes are drawn as 9 by 9 squares offset by 4,
        /// and hit tests accept a pointer up to 4 pixels off on each axis.
        /// </summary>
        private const int HandleBlockSize = 4;
        /// <summary>
        /// Rebuilt together with drawBmp on every zoom change; null until the first ZoomFit.
        /// </summary>
        scaleToG scale;

 
        Image myImage;
        IChartLayoutInfo chart;

        /// <summary>
        /// Deep copy taken at construction; FormClosing compares against it and restores it when
        /// the dialog is left without OK.
        /// </summary>
        Morphing morphBkp;
        Morphing morphing;



        /// <summary>
        /// Serializes DrawGrid so two draws never paint into drawBmp at once when drawing runs on
        /// the thread pool.
        /// </summary>
        private object drawLock;
        private int iter;

        private bool drawAsync;
        private bool drawWithClipping;

        /// <summary>
        /// Source of the draw in progress; starting a new draw cancels it so a stale draw stops
        /// early.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;


        /// <summary>
        /// Action of a drag, or the one the pointer would start; the Fine variants move by a
        /// quarter of the pointer distance.
        /// </summary>
        private enum MouseActionType { 
            None,
            Pan,
            MoveGridPoint,
            MoveGridPointFine,
            MoveWholeGrid,
            MoveWholeGridFine,
        };
        /// <summary>
        /// Entries of the radio list showing the mouse action; both whole-grid actions share
        /// eGridMove, and eNone is not put into the list.
        /// </summary>
        private enum enmMouseMove { 
            ePan,
            eGridMove,
            ePointMove,
            ePointMoveFine,
            eNone,
        };

        /// <summary>
        /// Action of the drag under way; None while no button is held, set on mouse down and reset
        /// on mouse up.
        /// </summary>
        MouseActionType mouseActCurrent;
        /// <summary>
        /// Action the pointer would start at its current position with the current keys, shown
        /// while no drag runs.
        /// </summary>
        MouseActionType mouseActFuture;
        private bool isCtrlDown;
        private bool isShiftDown;
        private bool isAltDown;
        private bool isSpaceDown;
        private bool isFDown;

        /// <summary>
        /// Index into AllGridElements of the node being dragged, set on mouse down.
        /// </summary>
        private int selectedGridIndex;
        /// <summary>
        /// Positions captured on mouse down; moves and pans are computed against these and not
        /// against the previous move event, so repeated events do not add up rounding errors.
        /// </summary>
        private PointF mouseDownScrollPos;
        private PointF mouseDownPicBox;
        private PointF mouseDownPanel;
        private PointF mousePosLastPan;
        /// <summary>
        /// Single undo step: a deep copy of the grid before the latest edit, or null when there is
        /// nothing to undo. Drags also rebuild the grid from it on every move event.
        /// </summary>
        private Morphing morphPrevious;
        /// <summary>
        /// One fast scale step equals four fine steps, since 1.02 to the fourth power is
        /// 1.08243216.
        /// </summary>
        private const double scaleFactFine = 1.02;
        private const double scaleFactFast = 1.082432160;

        private Label labFieldSize;
        private Slider tbSize;
        private Slider tbZoom;
        private Scrollable scrollpanel;
        private Panel panel;
        private ImageView pictureBox1;
        private Button btnPrecDec;
        private Button btnPrecInc;
        private Button btnSizePP;
        private Button btnSizeP;
        private Button btnSizeMM;
        private Button btnSizeM;
        private Button btnRotLeft;
        private Button btnRotRight;
        private Button btnUndo;
        private Button btnZoomFit;
        private Button btnZoomInc;
        private Button btnZoomDec;
        private Button btnOk;
        private Button btnCancel;
        private CheckBox chkShowPrint;
        private RadioButtonList rbMouseMove;

        /// <summary>
        /// Edits the passed morphing in place; the image is only drawn, and chart supplies the
        /// patch layout drawn over it. Handlers are attached after InitializeComponent because the
        /// controls, pictureBox1 included, are created there.
        /// </summary>
        public FormEtoMorphing(Morphing morphing, double relFieldSizeEdge, Bitmap image, EdlChart chart, string printConfigFileName, string imageFileName)
        {
            this.morphing = morphing;
            // Backup for FormClosing, which restores it when leaving without OK.
            morphBkp = HeMe.DeepObjectCopy(morphing) as Morphing;
            myImage = image;
            this.chart = chart;
            drawLock = new object();

            // Shows the action the mouse would do; InitializeComponent puts it into its group box.
            rbMouseMove = new RadioButtonList
            {
                Orientation = Orientation.Vertical,
                Spacing = LBEtoCommon.SpacingS,
                Padding = LBEtoCommon.Padding,
                ToolTip = Resources.TT_MorphRbMouseMove,
                // Selection goes by key, so each value needs its own.
                ItemKeyBinding = Binding.Delegate((enmMouseMove m) => m.ToString()),
                ItemTextBinding = Binding.Delegate((enmMouseMove m) =>
                {
                    switch (m)
                    {
                        case enmMouseMove.ePan: return Resources.Rbt_ePan;
                        case enmMouseMove.eGridMove: return Resources.Rbt_eGridMove;
                        case enmMouseMove.ePointMove: return Resources.Rbt_ePointMove;
                        default: return Resources.Rbt_ePointMoveFine;
                    }
                }),
                // Last, since the buttons are made with the bindings above.
                DataStore = new object[] { enmMouseMove.ePan, enmMouseMove.eGridMove, enmMouseMove.ePointMove, enmMouseMove.ePointMoveFine },
            };

            InitializeComponent();

            // Set after InitializeComponent because it writes to the tbSize slider created there;
            // the slider stores the area, the square of this edge length.
            RelFieldSizeEdge = relFieldSizeEdge;
            Title = Resources.Lab_MorphTitle + " - " + System.IO.Path.GetFileName(printConfigFileName) + " - " + System.IO.Path.GetFileName(imageFileName);

            btnPrecInc.Click += btnPrecInc_Click;
            btnPrecDec.Click += btnPrecDec_Click;
            btnRotLeft.Click += btnRotLeft_Click;
            btnRotRight.Click += btnRotRight_Click;
            btnSizeP.Click += btnGInc1_Click;
            btnSizePP.Click += btnGInc2_Click;
            btnSizeM.Click += btnGDec1_Click;
            btnSizeMM.Click += btnGDec2_Click;
            btnUndo.Click += btnUndo_Click;
            btnZoomInc.Click += btnZInc1_Click;
            btnZoomDec.Click += btnZDec1_Click;
            tbZoom.ValueChanged += tbZoom_ValueChanged;
            chkShowPrint.CheckedChanged += chkShowPrint_CheckedChanged;
            scrollpanel.Scroll += Scrollpanel_Scroll;
            pictureBox1.MouseDown += OnMouseDownPic;
            pictureBox1.MouseDown += OnMouseClick;
            pictureBox1.MouseMove += OnMouseMovePic;
            pictureBox1.MouseUp += OnMouseUpPic;
            pictureBox1.MouseEnter += OnMouseEnterPic;
            pictureBox1.MouseWheel += OnMouseWheel;
            KeyDown += Form_KeyDown;
            KeyUp += Form_KeyUp;
            Closing += FormClosing;

            // Fit and first draw run once the dialog is shown, so CalcFitZoomFact reads the scroll
            // panel's laid-out client size; until then scale and drawBmp are null.
            Shown += (sender, e) =>
            {
                // An empty image cannot be fitted or drawn.
                if ((myImage?.Width ?? 0) < 1 || (myImage?.Height ?? 0) < 1)
                {
                    MessageBox.Show(this, Resources.Warn_MorphImgEmpty, MessageBoxType.Warning);
                    return;
                }
                ZoomFit();
                EnDisableControls();
            };
        }

        
        /// <summary>
        /// Shows the raw slider value and redraws, since the patch layout passed to
        /// AllPatchesLayout depends on RelFieldSizeEdge.
        /// </summary>
        void FieldSizeChangeHandler()
        {
            labFieldSize.Text = tbSize.Value.ToString();
            ProvokeDraw();
        }

        /// <summary>
        /// Set to Ok only by the OK button; FormClosing treats any other value as leaving without
        /// OK.
        /// </summary>
        public DialogResult DialogResult
        {
            get;
            set;
        }

        private void EnDisableControls()
        {
            // Coarsening is offered only while Precision is above 2; undo only while a snapshot
            // exists.
            btnPrecDec.Enabled = morphing.Precision > 2;
            btnUndo.Enabled = morphPrevious != null;
        }




        /// <summary>
        /// returns the zoom factor to fit the view window size
        /// </summary>
        /// <returns></returns>
        private double CalcFitZoomFact()
        {
            // Takes the smaller of the width and height ratios so the whole image fits: a 1600 by
            // 900 image in an 800 by 600 panel gives min(0.5, 0.667) = 0.5.
            return Math.Min((double)scrollpanel.ClientSize.Width / myImage.Width, (double)scrollpanel.ClientSize.Height / myImage.Height);
        }


        private void CalcScaleObject()
        {
            // The slider range -5 to 15 gives multipliers from about 0.497 to about 8.14. For a
            // 1000 by 800 image, zoomFact 0.5 and slider 2, the factor is 0.66125 and the scale
            // object gets 661 by 529 after rounding.
            var factor = zoomFact * Math.Pow(1.15, tbZoom.Value);
            scale = new scaleToG((int)(myImage.Width * factor + 0.5), (int)(myImage.Height * factor + 0.5));
            // The bitmap reaches one pixel past the pixel position of unit point (1,1), so the
            // right and bottom grid nodes and lines lie inside it.
            drawBmp = new Bitmap( new Size( scale.VectToPoint( HeMe.NewVect2(1d, 1d) ) ) + 1, PixelFormat.Format32bppRgba);
            pictureBox1.Image = drawBmp;
        }

        private void btnPrecInc_Click(object sender, EventArgs e)
        {
            // The snapshot is taken before the change so undo returns to the old precision.
            UpdateMorphPrev();
            morphing.IncPrecision();
            ProvokeDraw();
            EnDisableControls();
        }

        private void btnPrecDec_Click(object sender, EventArgs e)
        {
            UpdateMorphPrev();
            morphing.DecPrecision();
            ProvokeDraw();
            EnDisableControls();
        }

        /// <summary>
        /// The caller reads the result here; after a confirmed close without OK this is the
        /// restored backup.
        /// </summary>
        public Morphing Morphing => morphing;

        /// <summary>
        /// draws the edit grid
        /// </summary>
        private bool DrawGrid(CancellationToken cancelToken)
        {

            // No bitmap exists before the first ZoomFit, for example when a slider change asks for
            // a draw before the dialog is shown; returning false skips the invalidate.
            if ((drawBmp?.Width??0)<1 || (drawBmp?.Height??0) < 1)
            {
                return false;
            }

            dbgWrite("DGEnter ");
            // Pixel position of unit point (1,1), the bitmap size minus one; the image is
            // stretched to this size so its corners coincide with the grid's unit square.
            var worldSize = scale.VectToPoint(HeMe.NewVect2(1d, 1d));
            lock ( drawLock )
            {
                // Checked inside the lock so a draw that waited for an older one and was
                // superseded meanwhile does no work.
                if ( cancelToken.IsCancellationRequested )
                {
                    return false;
                }
                    

                using (var gr = new Graphics(drawBmp))
                {
                    if ( drawWithClipping)
                    {
                        // Limits painting to the part visible in the scroll panel, in content
                        // coordinates; this is why scrolling redraws only when clipping is on.
                        gr.SetClip(new RectangleF(scrollpanel.ScrollPosition, scrollpanel.ClientSize));
                    }

                    gr.ImageInterpolation  = ImageInterpolation.None; // no interpolation needed
                    gr.DrawImage(myImage, new Rectangle(0, 0, worldSize.X, worldSize.Y));

                    dbgWrite("DGImgFin");


                    var precision = morphing.Precision;

                    int[] p1 = new int[2];
                    int[] p2 = new int[2];

                    /// lines in u dir
                    for (p1[0] = 0; p1[0] < precision - 1; p1[0]++)
                        for (p1[1] = 0; p1[1] < precision; p1[1]++)
                        {
                            // Lines along the first index join node (i, j) to (i+1, j); with
                            // Precision n that is n-1 times n lines.
                            p2[0] = p1[0] + 1;
                            p2[1] = p1[1] ;
                            gr.DrawLine(Pens.Red, scale.VectToPoint(morphing.GetGridElement(p1)), scale.VectToPoint(morphing.GetGridElement(p2)));
                        }

                    // lines in v dir
                    for (p1[0] = 0; p1[0] < precision; p1[0]++)
                        for (p1[1] = 0; p1[1] < precision - 1; p1[1]++)
                        {
                            // Lines along the second index join node (i, j) to (i, j+1).
                            p2[0] = p1[0] ;
                            p2[1] = p1[1] + 1;
                            gr.DrawLine(Pens.Red, scale.VectToPoint(morphing.GetGridElement(p1)), scale.VectToPoint(morphing.GetGridElement(p2)));
                        }

                    /// nodes
                    for (p1[0] = 0; p1[0] < precision ; p1[0]++)
                        for (p1[1] = 0; p1[1] < precision; p1[1]++)
                        {
                            // Each node becomes a 9 by 9 square centred on its pixel, matching the
                            // hit area of GridElementAtControlPos.
                            var vv = scale.VectToPoint(morphing.GetGridElement(p1));
                            vv.X -= 4;
                            vv.Y -= 4;
                            gr.FillRectangle(Brushes.Red, vv.X, vv.Y, 9, 9);
                        }


                    // A draw cancelled here still returns true, so the image and grid already
                    // painted are shown while the patch overlay is skipped.
                    if (cancelToken.IsCancellationRequested)
                        return true;


                    dbgWrite("DGLinFin");



                    /// now the print patches and resp the chamber polys
                    using Pen localDashedPen = new Pen(Colors.White);
                    localDashedPen.DashStyle = DashStyles.Dash;
                    // Patch corners are in the original unit square and pass through
                    // OrigToMorphed, so the overlay shows where the current grid puts each patch.
                    foreach ( var pli in chart.AllPatchesLayout(RelFieldSizeEdge) )
                    {
                        /// draw in the original poly
                        var outline = new PointF[pli.Corners.Length + 1];
                        // One more point than corners, with the index taken modulo the length, so
                        // the last segment closes the outline back to the first corner.
                        for (int i = 0; i < outline.Length; i++)
                        {
                            outline[i] = scale.VectToPoint(morphing.OrigToMorphed(pli.Corners[i % pli.Corners.Length]));
                        }

                        // Solid black under white dashes gives an alternating black and white
                        // line.
                        gr.DrawLines(Colors.Black, outline);
                        gr.DrawLines( localDashedPen, outline );

                        /// draw in the print area
                        if (chkShowPrint.Checked??true)
                        {


                            // The print area is filled only when the checkbox is checked, and an
                            // indeterminate (null) state counts as checked. Its polygon is closed
                            // the same way as the outline.
                            var polyMorphView = new PointF[pli.ViewPoly.Length + 1];
                            for (int i = 0; i < polyMorphView.Length; i++)
                            {
                                polyMorphView[i] = scale.VectToPoint(morphing.OrigToMorphed(pli.ViewPoly[i % pli.ViewPoly.Length]));
                            }

                            var wf = pli.ColorEtc.PrintRGB;
                            // Half transparent, so the image stays visible under the filled print
                            // area.
                            var mCol = new Color((float)wf[0], (float)wf[1], (float)wf[2], 0.5f);
                            using var brush = new SolidBrush(mCol);
                            gr.FillPolygon(brush, polyMorphView);
                        }

                    }








                    dbgWrite("DGTplFin");

                    gr.Flush();

                }




            }

            dbgWrite("DGFin   ");
            return true;
        }

        /// <summary>
        /// Finds the node nearest to a control point by distance in unit coordinates, then accepts
        /// it only if its pixel lies within HandleBlockSize on both axes; otherwise returns -1.
        /// Nearest in unit space need not be nearest in pixels when width and height differ.
        /// </summary>
        private int GridElementAtControlPos( PointF point )
        {
            var pointView = scale.PointToVect(point);

            double minDist = 100000;
            var minIdx = -1;
            for (int i = 0; i < morphing.AllGridElements.Length; i++)
            {
                var dist = (pointView - morphing.AllGridElements[i]).Norm();
                if ( dist < minDist )
                {
                    minDist = dist;
                    minIdx = i;
                }
            }

            var wp = scale.VectToPoint(morphing.AllGridElements[minIdx]);
            if (Math.Abs(wp.X - point.X) <= HandleBlockSize && Math.Abs(wp.Y - point.Y) <= HandleBlockSize)
            {
                return minIdx;
            }
            else
                return -1;
        }

        private void dbgWrite(string s)
        {
        }

        /// <summary>
        /// Each call cancels the previous draw's token before creating its own. With drawAsync the
        /// draw runs on the thread pool, otherwise inline; only a draw that returns true
        /// invalidates the view.
        /// </summary>
        private async Task DrawGridAndShow(SynchronizationContext sc)
        {
            iter++;

            cancellationTokenSource?.Cancel();

            cancellationTokenSource = new CancellationTokenSource();
            var cancelToken = cancellationTokenSource.Token;


            dbgWrite("StartN" + iter);


            bool drawResult = false;
            
            if (drawAsync)
            {
                drawResult = await Task.Run(() => DrawGrid(cancelToken), cancelToken);
            }
            else
            {
                drawResult = DrawGrid(cancelToken);
            }

            if (drawResult)
            {
                dbgWrite("  preInv");
                pictureBox1.Invalidate();
                dbgWrite("  finInv");
            }

            dbgWrite("Stop N" + iter);

            cancellationTokenSource = null;

        }

        /// <summary>
        /// The returned task is not awaited, so the caller goes on before an asynchronous draw
        /// ends.
        /// </summary>
        private void ProvokeDraw()
        {
            var context = SynchronizationContext.Current;
            DrawGridAndShow(context); 
        }



        /// <summary>
        /// Checks in order: Shift or Space means pan anywhere; a node handle under the pointer
        /// means node move; a point inside the quadrilateral of the four corner nodes means
        /// whole-grid move; anything else is None. Ctrl or F picks the fine variant.
        /// </summary>
        private MouseActionType GetMouseModeAtPos()
        {
            var mousePos = pictureBox1.PointFromScreen(Mouse.Position);

            var ottoPatch = MouseActionType.None;

            if( isShiftDown || isSpaceDown )
            {
                ottoPatch = MouseActionType.Pan;
            }
            else if (GridElementAtControlPos(mousePos) >= 0)
            {
                ottoPatch = (isCtrlDown || isFDown) 
                                    ? MouseActionType.MoveGridPointFine 
                                    : MouseActionType.MoveGridPoint;
            }
            else
            {
                // Highest index on each axis; the corners are listed in order around the grid so
                // they form a polygon outline.
                var precision = morphing.Precision - 1;
                var cornerPoints = new Vector[] {
                    morphing.GetGridElement(new int[] { 0, 0 }),
                    morphing.GetGridElement(new int[] { 0, precision }),
                    morphing.GetGridElement(new int[] { precision, precision }),
                    morphing.GetGridElement(new int[] { precision, 0 }),
                };

                if (scale.PointToVect(mousePos).IsInsidePolygon(cornerPoints))
                {
                    ottoPatch = isCtrlDown || isFDown 
                                    ? MouseActionType.MoveWholeGridFine
                                    : MouseActionType.MoveWholeGrid;
                }
            }

            return ottoPatch;
        }




        /// <summary>
        /// Stores the press positions and picks the action once; it stays fixed until mouse up even
        /// if keys change. Moves snapshot the grid first, so each move event and a later undo start
        /// from it.
        /// </summary>
        private void OnMouseDownPic(object sender, MouseEventArgs e)
        {
            if (sender != scrollpanel && sender != pictureBox1)
                return;

            // set mouse position
            mouseDownPicBox = pictureBox1.PointFromScreen(Mouse.Position);
            // Pan uses panel coordinates, which do not shift when the scroll position changes,
            // unlike pictureBox1 inside the scroll panel.
            mouseDownPanel = panel.PointFromScreen(Mouse.Position);

            mouseActCurrent = GetMouseModeAtPos();

            switch ( mouseActCurrent )
            {
                case MouseActionType.Pan:
                    mouseDownScrollPos = scrollpanel.ScrollPosition;
                    mousePosLastPan = mouseDownPanel;
                    handPanCursor.Set();
                    break;
                case MouseActionType.MoveGridPoint:
                case MouseActionType.MoveGridPointFine:
                    UpdateMorphPrev();
                    selectedGridIndex = GridElementAtControlPos(mouseDownPicBox);
                    break;
                case MouseActionType.MoveWholeGrid:
                case MouseActionType.MoveWholeGridFine:
                    UpdateMorphPrev();
                    break;
            }

        }

        /// <summary>
        /// Deep copy, so later in-place changes to morphing's vectors leave the snapshot intact.
        /// </summary>
        private void UpdateMorphPrev()
        {
            morphPrevious = (Morphing)HeMe.DeepObjectCopy(morphing);

            EnDisableControls();
        }

        private void UpdateModifierKeyState(Keys modifierKey)
        {
            // The Application key counts as Alt as well.
            isAltDown = modifierKey.HasFlag(Keys.Application) || modifierKey.HasFlag(Keys.Alt);
            isShiftDown = modifierKey.HasFlag(Keys.Shift);
            isCtrlDown = modifierKey.HasFlag(Keys.Control);
        }

        private void OnMouseWheel(object sender, MouseEventArgs e)
        {
            UpdateModifierKeyState(e.Modifiers);

            // Alt turns the wheel into zoom; without Alt the event is left unhandled.
            if (isAltDown)
            {
                // Zoom In
                if (e.Delta.Height > 0)
                {
                    zoomIncrement();

                    e.Handled = true;
                }
                // Zoom Out
                else if (e.Delta.Height < 0)
                {
                    zoomDecrement();

                    e.Handled = true;
                }
            }
        }


        private void OnMouseMovePic(object sender, MouseEventArgs e)
        {
            if (sender != scrollpanel && sender != pictureBox1)
                return;

            UpdateModifierKeyState(e.Modifiers);

            var wp = pictureBox1.PointFromScreen(Mouse.Position);
            // Offset from the press point in unit coordinates: 40 pixels right on a scale width of
            // 800 gives 0.05, or 0.0125 in fine mode.
            var delta = scale.PointToVect(wp - mouseDownPicBox);


            switch (mouseActCurrent)
            {
                case MouseActionType.None:
                    // Without a drag only the preview action is updated.
                    mouseActFuture = GetMouseModeAtPos();
                    break;
                case MouseActionType.Pan:

                    var wm = panel.PointFromScreen(Mouse.Position);

                    if (wm == mousePosLastPan)
                        return; /// nichts zu tun.

                    mousePosLastPan = wm;
                    // Scrolling opposite to the pointer motion drags the content with the pointer:
                    // moving 30 pixels right lowers the scroll position by 30.
                    var delScroll = mouseDownPanel - wm;




                    // The new position is clamped to between 0 and content size minus client size
                    // on each axis.
                    var newScrollPosition = mouseDownScrollPos + delScroll;

                    /// limit to visible area
                    newScrollPosition.X = newScrollPosition.X.Bound(0, scrollpanel.Content.Size.Width - scrollpanel.ClientSize.Width);
                    newScrollPosition.Y = newScrollPosition.Y.Bound(0, scrollpanel.Content.Size.Height - scrollpanel.ClientSize.Height);

                    scrollpanel.ScrollPosition = (Point)newScrollPosition;
                    ProvokeDraw();

                    break;
                case MouseActionType.MoveGridPoint:
                    MoveSelectedGridPoint(delta);
                    break;
                case MouseActionType.MoveGridPointFine:
                    MoveSelectedGridPoint(delta * 0.25);
                    break;

                case MouseActionType.MoveWholeGrid:
                    MoveWholeGrid(delta);
                    break;
                case MouseActionType.MoveWholeGridFine:
                    MoveWholeGrid(delta * 0.25);
                    break;

            }

            AdaptMouseCursor();

        }

        /// <summary>
        /// Rebuilds from the snapshot and shifts every node by the total offset. Each node is
        /// clamped to [0, 1] separately, so nodes pushed past an edge stop there while others keep
        /// moving, and the grid changes shape.
        /// </summary>
        private void MoveWholeGrid(Vector delta2)
        {
            morphing = (Morphing)HeMe.DeepObjectCopy(morphPrevious);
            foreach (var element in morphing.AllGridElements)
            {
                element.AddInplace(delta2);
                HeMe.Bound(element, 0, 1);
            }

            ProvokeDraw();
        }

        private void MoveSelectedGridPoint(Vector delta )
        {
            // Replaces the vector with snapshot plus offset instead of adding to the current one,
            // so successive move events do not accumulate.
            morphing.AllGridElements[selectedGridIndex] = morphPrevious.AllGridElements[selectedGridIndex] + delta;
            HeMe.Bound( morphing.AllGridElements[selectedGridIndex], 0, 1);
            ProvokeDraw();
        }

        /// <summary>
        /// Sets both the radio list and the cursor for an action; MoveWholeGridFine shares the
        /// eGridMove entry, and None clears the selection.
        /// </summary>
        private void adaptMouseCursorPart(MouseActionType mouseAction)
        {
            switch (mouseAction)
            {
                case MouseActionType.Pan:
                    rbMouseMove.SelectedValue = enmMouseMove.ePan;
                    handPanCursor.Set();
                    break;

                case MouseActionType.MoveGridPoint:
                    rbMouseMove.SelectedValue = enmMouseMove.ePointMove;
                    crossCursor.Set();
                    break;
                case MouseActionType.MoveGridPointFine:
                    rbMouseMove.SelectedValue = enmMouseMove.ePointMoveFine;
                    fineCrossCursor.Set();
                    break;

                case MouseActionType.MoveWholeGrid:
                    rbMouseMove.SelectedValue = enmMouseMove.eGridMove;
                    gridCursor.Set();
                    break;
                case MouseActionType.MoveWholeGridFine:
                    rbMouseMove.SelectedValue = enmMouseMove.eGridMove;
                    fineGridcCursor.Set();
                    break;

                case MouseActionType.None:
                default:
                    rbMouseMove.SelectedValue = null;
                    NSCursor.ArrowCursor.Set();
                    break;
            }
        }

        /// <summary>
        /// adjust mouse cursor according two current and
        /// future mouse mode
        /// </summary>
        private void AdaptMouseCursor()
        {
            // A running drag wins; otherwise the preview action is shown.
            adaptMouseCursorPart(mouseActCurrent);

            if (mouseActCurrent == MouseActionType.None)
                adaptMouseCursorPart(mouseActFuture);
        }



        /// <summary>
        /// Ends any drag and recomputes the preview at the release point.
        /// </summary>
        private void OnMouseUpPic(object sender, MouseEventArgs e)
        {
            mouseActCurrent = MouseActionType.None;
            mouseActFuture = GetMouseModeAtPos();
            AdaptMouseCursor();
        }


        private void tbSize_Scroll(object sender, EventArgs e)
        {
            ProvokeDraw();
        }




        /// <summary>
        /// Turns every node a quarter turn about (0.5, 0.5), which maps the unit square onto
        /// itself: (1, 0.5) becomes (0.5, 0).
        /// </summary>
        private void btnRotLeft_Click(object sender, EventArgs e)
        {
            UpdateMorphPrev();
            foreach ( var vect in morphing.AllGridElements)
            {
                vect.SubtractInplace(0.5);
                // rotate ccw
                var temp = vect[1];
                vect[1] = -vect[0];
                vect[0] = temp;

                vect.AddInplace(0.5);
            }
            ProvokeDraw();
        }

        /// <summary>
        /// The opposite quarter turn: (1, 0.5) becomes (0.5, 1).
        /// </summary>
        private void btnRotRight_Click(object sender, EventArgs e)
        {
            UpdateMorphPrev();
            foreach (var vect in morphing.AllGridElements)
            {
                vect.SubtractInplace(0.5);
                // rotate cw
                var temp = vect[1];
                vect[1] = vect[0];
                vect[0] = -temp;

                vect.AddInplace(0.5);
            }
            ProvokeDraw();
        }

        private void chkShowPrint_CheckedChanged(object sender, EventArgs e)
        {
            ProvokeDraw();
        }

        /// <summary>
        /// Without clipping the whole bitmap is already painted, so scrolling needs no redraw.
        /// </summary>
        private void Scrollpanel_Scroll(object sender, ScrollEventArgs e)
        {
            if ( drawWithClipping )
            {
                ProvokeDraw();
            }
            
        }

        /// <summary>
        /// The slider holds the area in hundredths and the edge is its square root. Edge 0.7 stores
        /// 49 and reads back 0.7, while 0.75 stores (int)56.25 = 56 and reads back about 0.748.
        /// </summary>
        public double RelFieldSizeEdge
        {
            get => Math.Sqrt(RelFieldSizeArea);
            set => RelFieldSizeArea = value * value;
        }

        public double RelFieldSizeArea
        {
            get => tbSize.Value * 0.01;
            set => tbSize.Value = (int)(value * 100);
        }


        /// <summary>
        /// Changes are detected by value against the backup; declining the confirmation keeps the
        /// dialog open. Confirming puts the backup back into the field, which the Morphing property
        /// then returns.
        /// </summary>
        private void FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DialogResult != DialogResult.Ok && !morphing.ValueEqual(morphBkp))
            {
                if (MessageBox.Show(Resources.Msg_Morphingchanged, Resources.Warn_data_loss, MessageBoxButtons.OKCancel) != DialogResult.Ok)
                {
                    e.Cancel = true;
                    return;
                }

                morphing = morphBkp;
            }
        }

        private void btnZInc1_Click(object sender, EventArgs e)
        {
            zoomIncrement();
        }

        /// <summary>
        /// Bounded by the slider's range, so button, key and wheel steps stop at its ends.
        /// </summary>
        private void zoomIncrement()
        {
            if (tbZoom.Value < tbZoom.MaxValue)
            {
                tbZoom.Value += 1;
                ZoomChanged();
            }
        }

        private void btnZDec1_Click(object sender, EventArgs e)
        {
            zoomDecrement();
        }

        private void zoomDecrement()
        {
            if (tbZoom.Value > tbZoom.MinValue)
            {
                tbZoom.Value -= 1;
                ZoomChanged();
            }
        }

        private void btnZoomFit_Click(object sender, EventArgs e)
        {
            ZoomFit();
        }

        /// <summary>
        /// Resets the slider to 0 so the effective factor is exactly the fit factor; the scale is
        /// rebuilt before drawing.
        /// </summary>
        private void ZoomFit()
        {
            zoomFact = CalcFitZoomFact();
            tbZoom.Value = 0;
            CalcScaleObject();
            ProvokeDraw();
        }

        private void tbZoom_ValueChanged(object sender, EventArgs e)
        {
            ZoomChanged();
        }

        /// <summary>
        /// Keeps the image centre at the same place in the view: old centre pixel (400, 300), new
        /// (460, 345) and scroll (100, 50) give scroll (160, 95). The old centre must be read
        /// before CalcScaleObject replaces scale.
        /// </summary>
        private void ZoomChanged()
        {
            var afp = scale.VectToPoint(HeMe.NewVect2(0.5, 0.5));
            var dispPos = scrollpanel.ScrollPosition;

            CalcScaleObject();

            var neue = scale.VectToPoint(HeMe.NewVect2(0.5, 0.5));

            var dispPos2 = dispPos - afp + neue;
            scrollpanel.ScrollPosition=  dispPos2;

            ProvokeDraw();

            if ( drawAsync)
                Thread.Sleep(100);


        }

        /// <summary>
        /// calculates the center of the grid by averaging all grid elements
        /// </summary>
        /// <returns></returns>
        private Vector FindCenterOfGrid()
        {
            // Mean of all nodes, which need not be the centre of their bounding box.
            var centrelPoint = new Vector(2, 0d);

            foreach (var v in morphing.AllGridElements)
            {
                centrelPoint += v;
            }

            // Divide by the count to get the mean as the centroid/center point
            centrelPoint.ScaleInplace(1.0 / morphing.AllGridElements.Count());

            return centrelPoint;
        }

        /// <summary>
        /// Tries to scale the grid points with a based on the morphing grid center.
        /// operation is performed only if all new points are inside the 0...1 Interval
        /// </summary>
        /// <param name="fact">scale factor</param>
        /// <returns>true if inside the limits</returns>
        bool TryScaleGrid(double fact)
        {
            // scale arount a centre
            var basePoint = FindCenterOfGrid();
            // basePoint becomes c(1 - fact), so fact * v + basePoint equals c + fact * (v - c),
            // which scales about the centre c.
            basePoint.ScaleInplace(1.0 - fact);

            // check if new points would be valid
            foreach (var v in morphing.AllGridElements)
            {
                // All nodes are checked before any change, so the grid is scaled fully or not at
                // all and a refusal takes no snapshot. With c = (0.5, 0.5) and fact 1.02, a node
                // at x = 0.99 moves to 0.9998 and passes, while one at x = 1 would reach 1.01 and
                // fail.
                var v1 = basePoint + v.Scale(fact);
                if (v1[0] < 0.0 || v1[0] > 1.0 || v1[1] < 0.0 || v1[1] > 1.0)
                    return false;
            }
            
            UpdateMorphPrev();

            // perform scaling
            foreach (var v in morphing.AllGridElements)
            {
                v.ScaleInplace(fact);
                v.AddInplace(basePoint);
            }
            ProvokeDraw();

            return true;
        }

        private void btnGInc1_Click(object sender, EventArgs e)
        {
            TryScaleGrid(scaleFactFine);
        }

        private void btnGInc2_Click(object sender, EventArgs e)
        {
            TryScaleGrid(scaleFactFast);
        }
        private void btnGDec1_Click(object sender, EventArgs e)
        {
            TryScaleGrid(1d / scaleFactFine);
        }

        private void btnGDec2_Click(object sender, EventArgs e)
        {
            TryScaleGrid(1d / scaleFactFast);
 
        }

        /// <summary>
        /// Moving onto or pressing on the image gives the scroll panel focus.
        /// </summary>
        private void OnMouseEnterPic(object sender, EventArgs e)
        {
            scrollpanel.Focus();
        }

        private void OnMouseClick(object sender, MouseEventArgs e)
        {
            scrollpanel.Focus();
        }

        /// <summary>
        /// Only one level: the snapshot becomes the grid and is cleared, so a second undo does
        /// nothing until the next edit.
        /// </summary>
        private void btnUndo_Click(object sender, EventArgs e)
        {
            if( morphPrevious != null )
            {
                morphing = morphPrevious;
                morphPrevious = null;
                ProvokeDraw();
                EnDisableControls();
            }
        }

        /// <summary>
        /// Ctrl with plus or minus zooms; Space and F are held-key flags for pan and fine mode. The
        /// preview action is recomputed after every key, so the cursor changes without moving the
        /// mouse.
        /// </summary>
        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Keys.Add:
                    if (e.Control)
                    {
                        zoomIncrement();
                        e.Handled = true;
                    }
                    break;
                case Keys.Subtract:
                    if (e.Control)
                    {
                        zoomDecrement();
                        e.Handled = true;
                    }
                    break;
                case Keys.Space:
                    isSpaceDown = true;
                    e.Handled = true;
                    break;
                case Keys.F:
                    isFDown = true;
                    e.Handled = true;
                    break;
            }

            mouseActFuture = GetMouseModeAtPos();
            AdaptMouseCursor();

            // A press whose only modifier is Alt is marked handled.
            if (e.Modifiers == Keys.Alt)
            {
                e.Handled = true;
            } 
        }

        private void Form_KeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Keys.F:
                    isFDown = false;
                    e.Handled = true;
                    break;
                case Keys.Space:
                    isSpaceDown = false;
                    e.Handled = true;
                    break;
            }

            mouseActFuture = GetMouseModeAtPos();
            AdaptMouseCursor();
        }

        /// <summary>
        /// Builds the controls and layout. pictureBox1 becomes the scroll panel's content, which
        /// does not expand, so the view keeps the bitmap's size and the panel scrolls when it is
        /// larger. Only the size slider and the OK, Cancel and fit buttons get handlers here; the
        /// constructor attaches the rest.
        /// </summary>
        private void  InitializeComponent()
        {
            Title = Resources.Lab_MorphTitle;
            Resizable = true;
            Size = new Size(830, 700);

            panel = new Panel
            {
                ToolTip = Resources.TT_Morph
            };

            scrollpanel = new Scrollable();



                btnUndo = new Button { Text = Resources.Btn_MorphUndo, ToolTip = Resources.TTBtn_MorphUndo, };
                btnZoomFit = new Button { Text = Resources.Btn_MorphFillWindow, ToolTip = Resources.TTBtn_MorphFillWindow, };
                btnZoomInc = new Button { Text = "+", Width = 30 };
                btnZoomDec = new Button { Text = "-", Width = 30 };
                chkShowPrint = new CheckBox { Text = Resources.Chk_MorphShowColor, ToolTip = Resources.TTChk_MorphShowColor };
                tbZoom = new Slider
                {
                    MinValue = -5,
                    MaxValue = 15,
                    Value = 0
                };


                tbSize = new Slider
                {
                    MinValue = 1,
                    MaxValue = 100,
                    Value = 70
                };
                labFieldSize = new Label { Text = Resources.Lab_MorphFieldSize };
                btnSizePP = new Button { Text = "++", Width = 30, ToolTip = Resources.TTBtn_MorphSizePP };
                btnSizeP = new Button { Text = "+", Width = 30, ToolTip = Resources.TTBtn_MorphSizeP };
                btnSizeMM = new Button { Text = "--", Width = 30, ToolTip = Resources.TTBtn_MorphSizeMM };
                btnSizeM = new Button { Text = "-", Width = 30, ToolTip = Resources.TTBtn_MorphSizeM };
                btnRotLeft = new Button { Text = Resources.Btn_MorphTurnLeft, Width = 30, ToolTip = Resources.TTBtn_MorphTurnLeft };
                btnRotRight = new Button { Text = Resources.Btn_MorphTurnRight, Width = 30 , ToolTip = Resources.TTBtn_MorphTurnRight };
                btnPrecDec = new Button { Text = Resources.Btn_MorphCoarse, Width = 70, ToolTip = Resources.TTBtn_MorphCoarse };
                btnPrecInc = new Button { Text = Resources.Btn_MorphFine, Width = 70 , ToolTip = Resources.TTBtn_MorphFine};
                btnOk = new Button { Text = Resources.Btn_MorphCalc,  ToolTip = Resources.TTBtn_MorphCalc };
                btnCancel = new Button { Text = Resources.Btn_MorphCancel,  };


                panel.Content = scrollpanel;


            Content = new TableLayout
                {
                    Padding = LBEtoCommon.Padding,
                    Spacing = LBEtoCommon.Spacing,
                    Rows =
                    {
                        new TableRow
                        {
                            ScaleHeight = true,
                            Cells = { panel }
                        },
                        new StackLayout
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = LBEtoCommon.Spacing.Width,
                            Items =
                            {
                                new GroupBox
                                {
                                    Text = Resources.Lab_MorphZoom,
                                    Content = new StackLayout
                                    {
                                        HorizontalContentAlignment = HorizontalAlignment.Center,
                                        Spacing = LBEtoCommon.SpacingS.Height,
                                        Padding = LBEtoCommon.Padding,
                                        Items =
                                        {
                                            btnZoomFit,
                                            new StackLayout
                                            {
                                                Orientation = Orientation.Horizontal,
                                                Items =
                                                {
                                                    btnZoomDec, tbZoom, btnZoomInc,
                                                }
                                            }
                                        }
                                    },
                                },
                                new GroupBox
                                {
                                    Text = Resources.Lab_MorphTemplate,
                                    Content = new StackLayout
                                    {
                                        Orientation = Orientation.Horizontal,
                                        Spacing = LBEtoCommon.Spacing.Width,
                                        Items =
                                        {
                                            new GroupBox
                                            {
                                                Text = Resources.Lab_MorphSize,
                                                Content = new StackLayout
                                                {
                                                    Spacing = LBEtoCommon.SpacingS.Height,
                                                    Padding = LBEtoCommon.Padding,
                                                    Items =
                                                    {
                                                        new StackLayout
                                                        {
                                                            Orientation = Orientation.Horizontal,
                                                            Spacing = LBEtoCommon.SpacingS.Width,
                                                            Items =
                                                            {
                                                                btnSizeP, btnSizePP
                                                            }
                                                        },
                                                        new StackLayout
                                                        {
                                                            Orientation = Orientation.Horizontal,
                                                            Spacing = LBEtoCommon.SpacingS.Width,
                                                            Items =
                                                            {
                                                                btnSizeM, btnSizeMM
                                                            }
                                                        },
                                                    }
                                                },
                                            },
                                            new GroupBox
                                            {
                                                Text = Resources.Lab_MorphTurn,
                                                MinimumSize = new Size(40, -1),
                                                Content = new StackLayout
                                                {
                                                    Padding = LBEtoCommon.Padding,
                                                    Spacing = LBEtoCommon.SpacingS.Height,
                                                    Items =
                                                    {
                                                        btnRotLeft,
                                                        btnRotRight,
                                                    }
                                                },
                                            },
                                            new GroupBox
                                            {
                                                Text = Resources.Lab_MorphGrid,
                                                Content = new StackLayout
                                                {
                                                    Padding = LBEtoCommon.Padding,
                                                    Spacing = LBEtoCommon.SpacingS.Height,
                                                    Items =
                                                    {
                                                        btnPrecInc,
                                                        btnPrecDec,
                                                    }
                                                },
                                            },
                                            new GroupBox
                                            {
                                                Text = Resources.Lab_MorphMeasZone,
                                                ToolTip = Resources.TT_MorphMeasZone,
                                                Content = new StackLayout
                                                {
                                                    Orientation = Orientation.Vertical,
                                                    HorizontalContentAlignment = HorizontalAlignment.Center,
                                                    Items =
                                                    {
                                                        tbSize, labFieldSize,
                                                    }
                                                },
                                            },
                                            new StackLayout
                                            {
                                                Items =
                                                {
                                                    new GroupBox
                                                    {
                                                        Content = btnUndo
                                                    },
                                                    new GroupBox
                                                    {
                                                        Content = chkShowPrint
                                                    }
                                                }
                                            },
                                        }
                                    },
                                }, 

                                /// mouse button
                                new GroupBox
                                {
                                    Text = Resources.Lab_MorphMClickMv,
                                    Content = rbMouseMove,
                                },
                            }
                        },
                        new TableRow
                        {

                            Cells =
                            {
                                new StackLayout
                                {
                                    Orientation = Orientation.Horizontal,
                                    Spacing = LBEtoCommon.Spacing.Width,
                                    Items =
                                    {
                                        new StackLayoutItem {Expand = true},
                                        btnCancel,
                                        btnOk,
                                    }
                                }
                            }
                        },

                    }
                }; //End TableLayout

            scrollpanel.ExpandContentWidth = false;
            scrollpanel.ExpandContentHeight = false;
            scrollpanel.Content = pictureBox1 = new ImageView();


            // Events
            tbSize.ValueChanged += (s, e) => FieldSizeChangeHandler();
            btnOk.Click += (s, e) => { DialogResult = DialogResult.Ok; Close(); };
            btnCancel.Click += (s, e) => { Close(); };
            btnZoomFit.Click += (s, e) => { ZoomFit(); rbMouseMove.Enabled = false; };
        }


    }
}
