/*
 * Runs the evaluate and export pages end to end. A chart photo is drawn from the app's own chart
 * bitmap and tinted by a made-up printer response. It is then measured through the morphing
 * dialog, and the resulting ICC profile is checked against the known tint with lcms2 transforms.
 * Building the profile is slow, so it happens once in the lazy tinted value. The other tests share
 * its saved .pcf, its profile bytes and its untinted photo. Dialog work is queued as actions with
 * StandIn.Answer that run when the modal window opens. Page state is read back from labels and
 * from which buttons are enabled.
 */
using System.Diagnostics;
using Eto.Forms;
using Eto.Mac;
using MathNet.Numerics.LinearAlgebra;
using SkiaSharp;
using WelviMex.Basic;
using WelviMex.Basic.Icc;
using WelviMex.Basic.Lcms;
using WelviMex.Common;
using WelviMex.Profiler;
using Xunit.Abstractions;
using static colymp.Tests.TestApp;
using static WelviMex.Common.PrintConfig;
using BasicRes = WelviMex.Basic.Properties.Resources;

namespace colymp.Tests
{
    /// <summary>Jobs J7 (evaluate: chart photo, morphing, measurement, ICC profile) and J8 (export page).</summary>
    public class EvaluateExportTests
    {
        /// <summary>
        /// Receives the timing and colour error figures that the profile test writes out.
        /// </summary>
        readonly ITestOutputHelper output;
        public EvaluateExportTests(ITestOutputHelper output) => this.output = output;

        // The "printer": black lifted, paper slightly yellow, blue weak in the mid-tones.
        static double Tint(int c, double x) => 0.10 + (c == 0 ? 0.88 * x : c == 1 ? 0.86 * x : 0.78 * Math.Pow(x, 1.5));

        /// <summary>
        /// Holds what the shared measurement produced: the window, the profile bytes, the saved
        /// .pcf path, the untinted photo path and the time taken in ms.
        /// </summary>
        class Measured { public FormEtoProfiler Form; public byte[] Icc; public string Pcf, Plain; public long Ms; }

        // The one generated profile (20-50 s): the tinted chart photo measured from the evaluate page, saved as MyPrinter.pcf.
        static readonly Lazy<Measured> tinted = new Lazy<Measured>(() =>
        {
            var form = WalkToEval(Path.Combine(Scratch, "MyPrinter.pcf"));
            // The untinted photo is not measured here; tests that cancel the morphing dialog use
            // it as a readable image.
            var m = new Measured { Form = form, Pcf = form.Vm.FileName, Plain = Photo(form, "plain.png", (c, x) => x) };
            var photo = Photo(form, "tinted.png", Tint);
            var sw = Stopwatch.StartNew();
            StandIn.Answer(photo);
            // The second answer runs inside the morphing dialog and presses its calculate button,
            // which starts the measurement.
            StandIn.Answer((Action<Window>)(w => Find<Button>(w, Resources.Btn_MorphCalc).PerformClick()));
            Click(form, Resources.Btn_MeasureInEval);
            // Pumps until the measurement count label reads "1"; the assertion fails with "no
            // measurement" if the pump gives up.
            Assert.True(StandIn.Pump(() => Count(form) == "1", 300000), "no measurement");
            m.Ms = sw.ElapsedMilliseconds;
            form.Vm.Save(m.Pcf);
            // Reloading the saved file makes Icc the profile exactly as stored, not as it was held
            // in memory.
            m.Icc = ((PrintConfig)EdlMRUDoc.Load(m.Pcf)).IccProfileData;
            return m;
        });

        static FormEtoProfiler OpenAtEval()
        {
            var form = OpenMainWindow();
            // Marks the photo step as finished, which opens the wizard steps up to evaluate; the
            // five Next calls then reach that page.
            form.Vm.AdaptStatus(enmStatus.PhotoFin);
            for (int i = 0; i < 5; i++) Next(form);
            return form;
        }

        // From the printer page to the evaluate page through each page's own action; Next moves only to an opened step.
        static FormEtoProfiler WalkToEval(string name)
        {
            var form = OpenMainWindow();
            // Ok confirms the printer setup dialog, which finishes the printer step so that Next
            // can move on.
            StandIn.Answer(DialogResult.Ok);
            Click(form, Resources.Btn_PanPrinter);
            Next(form);
            // The queued name answers the file-name dialog, and the name becomes the document's
            // file name.
            StandIn.Answer(name);
            Click(form, Resources.Btn_FileName);
            Next(form);
            Click(form, Resources.Btn_PanPrint);
            Next(form);
            // Ticking skip dry finishes the drying step without waiting, so the next two Next
            // calls reach evaluate.
            Controls(form).OfType<CheckBox>().Single(c => c.Text == Resources.Lab_SkipDry).Checked = true;
            StandIn.Pump();
            Next(form);
            Next(form);
            Assert.Contains(Controls(form).OfType<Button>(), b => b.Text == Resources.Btn_MeasureInEval);
            return form;
        }

        static FormEtoProfiler OpenDocument(string pcf)
        {
            var form = OpenMainWindow();
            StandIn.Answer(pcf);
            Menu(form, Resources.Menu_Open);
            return form;
        }

        static string Png(string name, int w, int h, Action<SKCanvas> draw)
        {
            // Draws into a w×h bitmap, writes it to Scratch as PNG and returns the file's path.
            using var bitmap = new SKBitmap(w, h);
            using (var canvas = new SKCanvas(bitmap)) draw(canvas);
            File.WriteAllBytes(Path.Combine(Scratch, name), bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray());
            return Path.Combine(Scratch, name);
        }

        // The chart as printed (title band is 75 px), padded so that its patch area's corners sit on the default grid (0.1/0.9).
        static string Photo(FormEtoProfiler form, string name, Func<int, double, double> tint)
        {
            // The chart bitmap as the app would print it, title band included.
            var chart = form.Vm.Bitmap.NsBIR.Bitmap;
            int w = chart.Width, h = chart.Height - 75;
            // One 256-entry lookup table per channel: t[c][v] = round(255·Tint(c, v/255)), and the
            // alpha table (c=3) is left unchanged. For example red at v=255 gives
            // round(249.9)=250.
            var t = Enumerable.Range(0, 4).Select(c => Enumerable.Range(0, 256).Select(v => (byte)(c == 3 ? v : Math.Round(255 * tint(c, v / 255.0)))).ToArray()).ToArray();
            // SKColorFilter.CreateTable takes its tables in alpha, red, green, blue order, so t[3]
            // comes first.
            using var paint = new SKPaint { ColorFilter = SKColorFilter.CreateTable(t[3], t[0], t[1], t[2]) };
            // The canvas is 5/4 of the patch area on each side. The background rectangle is drawn
            // with the filtered default paint, giving a lifted black. The chart is drawn at w/8
            // and h/8−75, so the title band falls above the top edge. The patch area then runs
            // from 0.125/1.25 = 0.1 to 1.125/1.25 = 0.9 of the image.
            return Png(name, w * 5 / 4, h * 5 / 4, c => { c.DrawRect(0, 0, w * 2, h * 2, paint); c.DrawBitmap(chart, w / 8, h / 8 - 75, paint); });
        }

        static void CloseUnsaved(FormEtoProfiler form)
        {
            // No answers the save-changes question, so the window closes without writing anything.
            StandIn.Answer(DialogResult.No);
            form.Close();
        }

        static string Count(Control form)
        {
            var labels = Controls(form).OfType<Label>().ToList();
            // The measurement count is the text of the label that comes right after the "number of
            // measurements" label.
            return labels[labels.FindIndex(l => l.Text == Resources.Lab_NoMeasurements) + 1].Text;
        }

        /// <summary>
        /// The order is measure, second measure, delete last, delete all, which is the order the
        /// expected arrays in the tests use.
        /// </summary>
        static bool[] EvalButtons(FormEtoProfiler form) => new[] { Resources.Btn_MeasureInEval, Resources.Btn_Measure2InEval,
            Resources.Btn_DeleteInEval, Resources.Btn_DeleteAllInEval }.Select(b => IsEnabled(form, b)).ToArray();

        static Vector Lab(Vector xyz, Vector white) => new ColorCalcLab(white).XyzToLab(xyz);
        /// <summary>
        /// Rounds to the 8-bit steps a PNG can hold, as the tinted photo stores them.
        /// </summary>
        static double Q(double x) => Math.Round(255 * x) / 255;
        /// <summary>
        /// The XYZ a patch should read as: each channel is tinted and quantised like the photo
        /// pixels, then converted from sRGB.
        /// </summary>
        static Vector PhotoXyz(Vector rgb) => ColorCalc.SrgbToXYZ(HeMe.NewVect3(Q(Tint(0, rgb[0])), Q(Tint(1, rgb[1])), Q(Tint(2, rgb[2]))));

        // Device RGB -> PCS XYZ (A2B1) or back (B2A1) with lcms2, relative colorimetric.
        static double[][] Lcms(byte[] icc, IEnumerable<Vector> input, bool toDevice)
        {
            // Opens the profile from memory and a built-in XYZ profile; toDevice picks which of
            // the two is the source of the transform.
            IntPtr prof = NativeMethods.cmsOpenProfileFromMem(icc, (uint)icc.Length), xyz = NativeMethods.cmsCreateXYZProfile();
            Assert.NotEqual(IntPtr.Zero, prof);
            var t = NativeMethods.cmsCreateTransform(toDevice ? xyz : prof, toDevice ? Format.TYPE_XYZ_DBL : Format.TYPE_RGB_DBL,
                toDevice ? prof : xyz, toDevice ? Format.TYPE_RGB_DBL : Format.TYPE_XYZ_DBL, Intent.INTENT_RELATIVE_COLORIMETRIC, 0);
            Assert.NotEqual(IntPtr.Zero, t);
            // The vectors are flattened into XYZ or RGB triplets, so the pixel count is the value
            // count divided by 3.
            var values = input.SelectMany(v => (double[])v).ToArray();
            var result = new double[values.Length];
            NativeMethods.cmsDoTransform(t, values, result, (uint)values.Length / 3);
            // The transform and both profiles are released before the results are split back into
            // triplets.
            NativeMethods.cmsDeleteTransform(t);
            NativeMethods.cmsCloseProfile(xyz);
            NativeMethods.cmsCloseProfile(prof);
            return result.Chunk(3).ToArray();
        }

        [Fact]
        public void Evaluate_TintedChartPhoto_GivesProfileThatReproducesIt()
        {
            var m = tinted.Value;
            output.WriteLine($"measurement and profile: {m.Ms} ms");
            var p = new IccProfile();
            p.ReadProfile(new MemoryStream(m.Icc));
            // The profile's description comes from the document's file name, MyPrinter.
            Assert.Equal("MyPrinter", ((IccTagDesc)p.GetTag(IccFormat.icTagSignature.icSigProfileDescriptionTag)).Text);
            // Each tag name is turned into its enum value by adding the icSig prefix and Tag
            // suffix.
            foreach (var tag in new[] { "AToB0", "AToB1", "AToB2", "BToA0", "BToA1", "BToA2", "Gamut", "Copyright" })
                Assert.NotNull(p.GetTag(Enum.Parse<IccFormat.icTagSignature>("icSig" + tag + "Tag")));
            var white = PhotoXyz(HeMe.NewVect3(1, 1, 1));
            // The media white point must match the tinted paper white within 0.005 in XYZ.
            Assert.True((((IccTagXYZ)p.GetTag(IccFormat.icTagSignature.icSigMediaWhitePointTag)).Xyz - white).Norm() < 0.005);

            // A 10×10×10 grid of device colours made from the digits of i: i=123 gives (1/9, 2/9,
            // 3/9).
            var patches = Enumerable.Range(0, 1000).Select(i => HeMe.NewVect3(i / 100 / 9.0, i / 10 % 10 / 9.0, i % 10 / 9.0)).ToList();
            var d50 = new WhitePoint(WhitePoint.WPType.D50White).Xyz;
            var measured = patches.Select(v => Lab(PhotoXyz(v), white)).ToList();
            // A2B1 maps each patch to PCS XYZ, and its Lab under D50 is compared with the expected
            // Lab relative to the paper white. Relative colorimetric maps the media white to D50,
            // so the two sides are on the same scale.
            var dE = Lcms(m.Icc, patches, false).Select((xyz, i) => (Lab(new Vector(xyz), d50) - measured[i]).Norm()).ToList();
            // The reverse check: the expected Lab goes back to XYZ under D50, then through B2A1 to
            // device RGB, which should land near the original patch.
            var back = Lcms(m.Icc, measured.Select(lab => new ColorCalcLab(d50).LabToXyz(lab)), true).Select((d, i) => (new Vector(d) - patches[i]).Norm()).ToList();
            output.WriteLine($"A2B1 dE mean {dE.Average():F2} max {dE.Max():F2}; B2A1 device error mean {back.Average():F3}");
            Assert.True(dE.Average() < 1 && dE.Max() < 3);
            Assert.True(back.Average() < 0.05);

            Assert.Contains(BasicRes.MeasurementAcq, m.Form.Vm.Description);
            // The description gains a line naming the photo, sRGB and the gamut volume as a
            // percentage with two decimals.
            Assert.Matches(@"tinted\.png sRGB" + BasicRes.GamutVolume + @"\d+\.\d\d %sRGB", m.Form.Vm.Description);
            Assert.Equal(enmStatus.EvalFin, m.Form.Vm.Status);
            // After one measurement, measure and delete last are disabled while the second
            // measurement and delete all are enabled.
            Assert.Equal(new[] { false, true, false, true }, EvalButtons(m.Form));
            Assert.True(IsEnabled(m.Form, Resources.Btn_MainNext));
            CloseUnsaved(m.Form);
        }

        [Fact]
        public void MorphingDialog_ButtonsEditTheGrid_OkReturnsItAndFieldSize_CancelRestoresIt()
        {
            var form = OpenMainWindow();
            var photo = new LBBitmapCM(Photo(form, "grid.png", (c, x) => x));
            // Builds a morphing dialog over the untinted photo and the current chart. The user
            // action is queued before ShowModal so that it runs once the dialog is shown.
            FormEtoMorphing Dialog(Morphing morphing, Action<Window> user)
            {
                var dlg = new FormEtoMorphing(morphing, 0.5, photo.Bitmap.NativeBitmap, form.Vm.LastChart, form.Vm.FileName, "grid.png");
                StandIn.Answer(user);
                dlg.ShowModal();
                return dlg;
            }
            // Some buttons are found by their tooltip instead of their text, so both are matched.
            static void Press(Window w, string text) => Controls(w).OfType<Button>().First(b => b.Text == text || b.ToolTip == text).PerformClick();

            // The size step is taken back by Undo, so only the precision steps, the turn and the
            // slider reach the result.
            var ok = Dialog(new Morphing(), w =>
            {
                Press(w, Resources.Btn_MorphFine);
                Press(w, Resources.Btn_MorphCoarse);
                Press(w, Resources.Btn_MorphTurnRight);
                Press(w, Resources.TTBtn_MorphSizeP);
                Press(w, Resources.Btn_MorphUndo);
                Press(w, Resources.Btn_MorphFine);
                Controls(w).OfType<Slider>().Single(sl => sl.MaxValue == 100).Value = 49;
                Press(w, Resources.Btn_MorphCalc);
            });
            Assert.Equal(DialogResult.Ok, ok.DialogResult);
            Assert.Equal(3, ok.Morphing.Precision);
            // Turned right about the centre: the corner at (0.1, 0.1) goes to (0.9, 0.1); the scaling was undone.
            Assert.Equal(new[] { 0.9, 0.1 }, ok.Morphing.GetGridElement(new[] { 0, 0 }).Select(v => Math.Round(v, 9)));
            Assert.Equal(0.7, ok.RelFieldSizeEdge, 9);

            var kept = new Morphing();
            var cancelled = Dialog(kept, w =>
            {
                Press(w, Resources.Btn_MorphTurnRight);
                // Cancel after an edit asks whether to drop the changed grid; Ok drops it, and the
                // grid returns to its default.
                StandIn.Answer(DialogResult.Ok);
                Press(w, Resources.Btn_MorphCancel);
            });
            Assert.NotEqual(DialogResult.Ok, cancelled.DialogResult);
            Assert.True(cancelled.Morphing.ValueEqual(new Morphing()));
            Assert.Contains(StandIn.Log, l => l.Contains(Resources.Msg_Morphingchanged));

            // A grid on the image's edges: its bottom-right node is drawn as fully as its top-left one.
            var edges = new Morphing();
            // Rounding snaps the default 0.1 and 0.9 coordinates to 0 and 1, putting every node on
            // an image edge.
            foreach (var v in edges.AllGridElements) { v[0] = Math.Round(v[0]); v[1] = Math.Round(v[1]); }
            var red = new int[2];
            Dialog(edges, w =>
            {
                var image = (Eto.Drawing.Bitmap)Controls(w).OfType<ImageView>().Single().Image;
                // Counts the opaque, strongly red pixels in the 8×8 block whose top-left corner is
                // (x0, y0).
                int Red(int x0, int y0) => Enumerable.Range(0, 64).Count(i => image.GetPixel(x0 + i % 8, y0 + i / 8) is var c && c.R > 0.9 && c.G < 0.1 && c.A > 0.9);
                red = new[] { Red(0, 0), Red(image.Width - 8, image.Height - 8) };
                Press(w, Resources.Btn_MorphCancel);
            });
            Assert.Equal(red[0], red[1]);
            CloseUnsaved(form);
        }

        [Fact]
        public void MorphingDialog_MouseDragsMoveAPointOrTheGrid_UndoTakesTheLastDragBack()
        {
            var form = OpenMainWindow();
            var photo = new LBBitmapCM(Photo(form, "grid.png", (c, x) => x));
            var dlg = new FormEtoMorphing(new Morphing(), 0.5, photo.Bitmap.NativeBitmap, form.Vm.LastChart, form.Vm.FileName, "grid.png");
            // Grid snapshots in order: the start, after each of the two drags, after undo, and
            // after the pan.
            var grids = new List<double[][]>();
            var view = new Eto.Drawing.Size();
            var scrolled = new List<Eto.Drawing.Point>();
            void Keep() => grids.Add(dlg.Morphing.AllGridElements.Select(v => v.ToArray()).ToArray());
            StandIn.Answer((Action<Window>)(w =>
            {
                var pic = Controls(w).OfType<ImageView>().Single();
                view = pic.Image.Size - 1; // the unit square, from the first pixel to the last
                var mouse = (Control.ICallback)((Eto.ICallbackSource)pic).Callback;
                void Drag(double x, double y, float dx, float dy, Keys keys = Keys.None)
                {
                    // Turns unit coordinates into view pixels, rounded to the nearest one; with a
                    // width of 500, x=0.1 gives pixel 50.
                    var at = new Eto.Drawing.PointF((int)(view.Width * x + 0.5), (int)(view.Height * y + 0.5));
                    // The pointer position is set as well as passed in the events, so the dialog
                    // can read either.
                    Mouse.Position = at;
                    mouse.OnMouseMove(pic, new MouseEventArgs(MouseButtons.None, keys, at));
                    mouse.OnMouseDown(pic, new MouseEventArgs(MouseButtons.Primary, keys, at));
                    Mouse.Position = at += new Eto.Drawing.SizeF(dx, dy);
                    mouse.OnMouseMove(pic, new MouseEventArgs(MouseButtons.Primary, keys, at));
                    mouse.OnMouseUp(pic, new MouseEventArgs(MouseButtons.Primary, keys, at));
                    Keep();
                }
                Keep();
                // The first drag grabs the corner node at (0.1, 0.1) and should move only that
                // node. The second starts inside the grid and should move the whole grid.
                Drag(0.1, 0.1, 20, 10);
                Drag(0.5, 0.5, -10, 30);
                Find<Button>(w, Resources.Btn_MorphUndo).PerformClick();
                Keep();
                // Zoomed in, a Shift-drag pans: the view scrolls against the drag, bounded to the content.
                var scroll = Controls(w).OfType<Scrollable>().Single();
                // Five zoom steps make the content larger than the view so that it can scroll.
                for (var i = 0; i < 5; i++)
                    Find<Button>(w, "+").PerformClick();
                scrolled.Add(scroll.ScrollPosition);
                Drag(0.5, 0.5, -500, -25, Keys.Shift);
                scrolled.Add(scroll.ScrollPosition);
                // Content size minus client size is the largest scroll position, which bounds the
                // pan.
                scrolled.Add(new Eto.Drawing.Point(scroll.Content.Size - scroll.ClientSize));
                StandIn.Answer(DialogResult.Ok);
                Find<Button>(w, Resources.Btn_MorphCancel).PerformClick();
            }));
            dlg.ShowModal();

            var image = photo.Bitmap.NativeBitmap;
            // The view must be wider than 400 px and keep the image's aspect ratio within 0.01.
            Assert.True(view.Width > 400 && Math.Abs((double)view.Width / view.Height - (double)image.Width / image.Height) < 0.01);
            // The change of node i between two snapshots, coordinate by coordinate, rounded to 9
            // decimals so that float noise does not count.
            double[] Shift(int from, int to, int i) => grids[to][i].Zip(grids[from][i], (a, b) => Math.Round(a - b, 9)).ToArray();
            double[] Expected(double dx, double dy) => new[] { Math.Round(dx / view.Width, 9), Math.Round(dy / view.Height, 9) };
            // The point under the mouse follows the drag, the others stay; a drag inside the grid moves every point.
            Assert.Equal(Expected(20, 10), Shift(0, 1, 0));
            // Snapshot 3 equals 1, so undo took back only the second drag; snapshot 4 equals 3, so
            // the pan left the grid alone.
            Assert.All(Enumerable.Range(1, grids[0].Length - 1), i => Assert.Equal(Expected(0, 0), Shift(0, 1, i)));
            Assert.All(Enumerable.Range(0, grids[0].Length), i => Assert.Equal(Expected(-10, 30), Shift(1, 2, i)));
            Assert.Equal(grids[1], grids[3]);
            Assert.Equal(grids[3], grids[4]);
            // The view scrolls against the drag. Dragging left by 500 would push X beyond the
            // limit, so X stops at the largest scroll position, while Y grows by exactly 25.
            Assert.True(scrolled[0].X > 0 && scrolled[0].X + 500 > scrolled[2].X && scrolled[0].Y + 25 < scrolled[2].Y);
            Assert.Equal(new Eto.Drawing.Point(scrolled[2].X, scrolled[0].Y + 25), scrolled[1]);
            CloseUnsaved(form);
        }

        [Fact]
        public void Evaluate_CancelledMorphingOrUnreadableImage_ChangesNothing()
        {
            // Reading Plain forces the shared measurement to run first, so that the untinted photo
            // exists.
            var plain = tinted.Value.Plain;
            var form = OpenAtEval();
            // The first measure uses the readable photo, and the morphing dialog is cancelled.
            StandIn.Answer(plain);
            StandIn.Answer((Action<Window>)(w => Find<Button>(w, Resources.Btn_MorphCancel).PerformClick()));
            Click(form, Resources.Btn_MeasureInEval);
            // Each unreadable file, whether PNG or raw, must give an error box without opening the
            // morphing dialog.
            foreach (var name in new[] { "broken.png", "broken.cr2" })
            {
                File.WriteAllText(Path.Combine(Scratch, name), "not an image");
                StandIn.Answer(Path.Combine(Scratch, name));
                Click(form, Resources.Btn_MeasureInEval);
            }
            // Exactly one morphing dialog, no progress window, and no measurement, profile or
            // status change.
            Assert.Single(StandIn.Log, l => l.Contains("(FormEtoMorphing)"));
            Assert.DoesNotContain(StandIn.Log, l => l.Contains("(FormEtoProgress)"));
            Assert.Equal(2, StandIn.Log.Count(l => l.StartsWith("message box") && l.Contains(Resources.Error_UnableToOpenImageFile)));
            Assert.Equal("0", Count(form));
            Assert.False(form.Vm.HasICCData);
            Assert.Equal(enmStatus.PhotoFin, form.Vm.Status);
            Assert.Equal(new[] { true, false, false, false }, EvalButtons(form));
            CloseUnsaved(form);
        }

        [Fact]
        public void Evaluate_DeleteLastAndDeleteAll_FollowPrintConfig()
        {
            // Adds a second measured slot to the shared document and saves a copy, so that it
            // opens with two measurements.
            var doc = (PrintConfig)EdlMRUDoc.Load(tinted.Value.Pcf);
            doc.PrepareMeasurement();
            doc.LastMeasurement.IsMeasured = true;
            var two = Path.Combine(Scratch, "Two.pcf");
            doc.Save(two);
            var form = OpenDocument(two);
            Assert.Equal("2", Count(form));
            Assert.Equal(new[] { false, true, true, true }, EvalButtons(form));

            StandIn.Answer(tinted.Value.Plain);
            StandIn.Answer((Action<Window>)(w => Find<Button>(w, Resources.Btn_MorphCancel).PerformClick()));
            // A second measurement whose morphing is cancelled keeps the count at 2.
            Click(form, Resources.Btn_Measure2InEval);
            Assert.Equal("2", Count(form));
            // Deleting the last measurement keeps EvalFin. Deleting all falls back to PhotoFin and
            // disables Next.
            Click(form, Resources.Btn_DeleteInEval);
            Assert.Equal("1", Count(form));
            Assert.Equal(new[] { false, true, false, true }, EvalButtons(form));
            Assert.Equal(enmStatus.EvalFin, form.Vm.Status);

            Click(form, Resources.Btn_DeleteAllInEval);
            Assert.Equal("0", Count(form));
            Assert.Equal(new[] { true, false, false, false }, EvalButtons(form));
            Assert.Equal(enmStatus.PhotoFin, form.Vm.Status);
            Assert.False(IsEnabled(form, Resources.Btn_MainNext));
            CloseUnsaved(form);
        }

        [Fact]
        public void Export_SamplePreviewsPrintAndTiff_FollowTheProfile()
        {
            var form = OpenDocument(tinted.Value.Pcf);
            // The shared document opens on evaluate, and Next moves on to the export page.
            Next(form);
            var pic = Controls(Controls(form).OfType<PanelExport>().Single()).OfType<ImageView>().Single();
            Assert.NotNull(pic.Image);
            // A 48×16 image of three 16-px grey squares with the levels 64, 128 and 192.
            StandIn.Answer(Png("greys.png", 48, 16, c => { for (int i = 0; i < 3; i++) c.DrawRect(16 * i, 0, 16, 16, new SKPaint { Color = new SKColor((byte)(64 * i + 64), (byte)(64 * i + 64), (byte)(64 * i + 64)) }); }));
            Click(form, Resources.Btn_ImgLoad);
            var vm = form.Vm;
            // Samples the centre of each square, at (8+16i, 8).
            Vector[] Px(LBBitmap b) => Enumerable.Range(0, 3).Select(i => b.GetPixel(8 + 16 * i, 8)).ToArray();
            var (orig, noCC, print) = (Px(vm.ImgSample), Px(vm.ImgSampleNoCC), Px(vm.ImgSamplePrint));
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(64 * (i + 1) / 255.0, orig[i][2], 3);
                Assert.True(noCC[i][2] - noCC[i][0] < -0.05, "the uncorrected print shows the printer's weak blue");
                Assert.True(print[i][2] - print[i][0] > 0.05, "the corrected print adds blue");
            }
            var rb = Controls(form).OfType<EnumRadioButtonList<enmRendIntent>>().Single();
            var cc = new Dictionary<enmRendIntent, Vector[]>();
            // Each rendering intent must show the corrected sample in the preview while leaving
            // the uncorrected sample unchanged.
            foreach (var intent in new[] { enmRendIntent.eINTENT_PERCEPTUAL, enmRendIntent.eINTENT_ABSOLUTE_COLORIMETRIC, enmRendIntent.eINTENT_RELATIVE_COLORIMETRIC })
            {
                rb.SelectedValue = intent;
                StandIn.Pump();
                Assert.Same(vm.ImgSampleCC.NativeBitmap, pic.Image);
                cc[intent] = Px(vm.ImgSampleCC);
                Assert.Equal(noCC.Select(v => (double[])v), Px(vm.ImgSampleNoCC).Select(v => (double[])v));
            }
            var rel = cc[enmRendIntent.eINTENT_RELATIVE_COLORIMETRIC];
            double Diff(Vector[] a) => a.Zip(rel, (x, y) => (x - y).Norm()).Max();
            // Relative colorimetric keeps the greys neutral; perceptual and absolute colorimetric
            // must visibly differ from it.
            Assert.All(rel, v => Assert.True(Math.Abs(v[2] - v[0]) < 0.02, "the corrected preview is neutral"));
            Assert.True(Diff(cc[enmRendIntent.eINTENT_PERCEPTUAL]) > 0.01 && Diff(cc[enmRendIntent.eINTENT_ABSOLUTE_COLORIMETRIC]) > 0.03);

            StandIn.Answer(DialogResult.Ok);
            Click(form, Resources.Btn_ImgPrint);
            // The text after the 7-character "print: " prefix of the last such log line is the
            // path of the printed page image. Its centre pixel is compared with the middle grey
            // square of the print image.
            var page = SKBitmap.Decode(StandIn.Log.Last(l => l.StartsWith("print: ")).Substring(7));
            var centre = page.GetPixel(page.Width / 2, page.Height / 2);
            Assert.True(Math.Abs(centre.Blue / 255.0 - Px(vm.ImgSamplePrint)[1][2]) < 0.01 && Math.Abs(centre.Red / 255.0 - Px(vm.ImgSamplePrint)[1][0]) < 0.01);
            var tiff = Path.Combine(Scratch, "greys-print.tif");
            StandIn.Answer(tiff);
            Click(form, Resources.Btn_ImgExport);
            // The exported TIFF must match the print image in size and in every pixel.
            LBBitmap saved = new LBBitmap(File.OpenRead(tiff), false), expected = vm.ImgSamplePrint;
            Assert.Equal((48, 16), (saved.Width, saved.Height));
            for (int x = 0; x < 48; x++) for (int y = 0; y < 16; y++) Assert.Equal((double[])expected.GetPixel(x, y), (double[])saved.GetPixel(x, y));
            Assert.DoesNotContain(StandIn.Log, l => l.StartsWith("message box"));
            CloseUnsaved(form);
        }

        [Fact]
        public void Export_IccProfile_RefusedInDemo_PrintConfigWritesItNamedByFile()
        {
            var form = OpenDocument(tinted.Value.Pcf);
            Next(form);
            var refused = Path.Combine(Scratch, "Refused.icc");
            StandIn.Answer(refused);
            // The button and the menu item are each refused with the demo message; no save dialog
            // opens and no file is written.
            Click(form, Resources.Btn_IccExport);
            Menu(form, Resources.Menu_ICC_Export);
            Assert.Equal(2, StandIn.Log.Count(l => l.StartsWith("message box") && l.Contains(Resources.Lab_DemoVersion)));
            Assert.DoesNotContain(StandIn.Log, l => l.StartsWith("SaveFileDialog"));
            Assert.False(File.Exists(refused));
            CloseUnsaved(form);

            var doc = (PrintConfig)EdlMRUDoc.Load(tinted.Value.Pcf);
            var file = Path.Combine(Scratch, "Studio Printer.icc");
            // PrintConfig writes the profile regardless and remembers the path. The profile's
            // description is taken from the file name, and its transforms match the stored profile
            // for the two colours tested.
            doc.ExportICCFile(file);
            Assert.Equal(file, doc.FileNameICCImpex);
            var p = new IccProfile();
            p.ReadProfile(file);
            Assert.Equal("Studio Printer", ((IccTagDesc)p.GetTag(IccFormat.icTagSignature.icSigProfileDescriptionTag)).Text);
            var rgb = new[] { HeMe.NewVect3(1, 1, 1), HeMe.NewVect3(0.2, 0.5, 0.8) };
            Assert.Equal(Lcms(tinted.Value.Icc, rgb, false), Lcms(File.ReadAllBytes(file), rgb, false));
        }
    }
}
