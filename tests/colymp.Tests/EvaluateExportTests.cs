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

namespace colymp.Tests
{
    /// <summary>Jobs J7 (evaluate: photo, morphing, measurement, ICC profile) and J8 (export page).</summary>
    public class EvaluateExportTests
    {
        readonly ITestOutputHelper output;
        public EvaluateExportTests(ITestOutputHelper output) => this.output = output;

        static double Tint(int c, double x) => 0.10 + (c == 0 ? 0.88 * x : c == 1 ? 0.86 * x : 0.78 * Math.Pow(x, 1.5));

        class Measured { public FormEtoProfiler Form; public byte[] Icc; public string Pcf, Plain; public long Ms; public string Count; }

        static readonly Lazy<Measured> tinted = new Lazy<Measured>(() =>
        {
            var form = OpenMainWindow();
            form.Vm.FileName = Path.Combine(Scratch, "MyPrinter.pcf");
            form.Vm.AdaptStatus(PrintConfig.enmStatus.PhotoFin);
            for (int i = 0; i < 5; i++) Next(form);
            var m = new Measured { Form = form, Plain = Photo(form, "plain.png", (c, x) => x) };
            var photo = Photo(form, "tinted.png", Tint);
            var sw = Stopwatch.StartNew();
            Measure(form, Resources.Btn_MeasureInEval, photo, "1");
            m.Ms = sw.ElapsedMilliseconds;
            m.Pcf = Path.Combine(Scratch, "MyPrinter.pcf");
            form.Vm.Save(m.Pcf);
            m.Icc = ((PrintConfig)EdlMRUDoc.Load(m.Pcf)).IccProfileData;
            m.Count = Count(form);
            return m;
        });

        static string Photo(FormEtoProfiler form, string name, Func<int, double, double> tint)
        {
            var chart = form.Vm.Bitmap.NsBIR.Bitmap;
            int w = chart.Width, h = chart.Height - 75;
            using var photo = new SKBitmap(w * 5 / 4, h * 5 / 4);
            using (var canvas = new SKCanvas(photo))
            using (var paint = new SKPaint())
            {
                var t = Enumerable.Range(0, 3).Select(c => Enumerable.Range(0, 256).Select(v => (byte)Math.Round(255 * tint(c, v / 255.0))).ToArray()).ToArray();
                paint.ColorFilter = SKColorFilter.CreateTable(Enumerable.Range(0, 256).Select(v => (byte)v).ToArray(), t[0], t[1], t[2]);
                canvas.Clear(SKColors.White);
                canvas.DrawRect(0, 0, photo.Width, photo.Height, paint);
                canvas.DrawBitmap(chart, w / 8, h / 8 - 75, paint);
            }
            var file = Path.Combine(Scratch, name);
            using (var data = photo.Encode(SKEncodedImageFormat.Png, 100))
                File.WriteAllBytes(file, data.ToArray());
            return file;
        }

        static void Measure(FormEtoProfiler form, string button, string photo, string count)
        {
            StandIn.Answer(photo);
            StandIn.Answer((Action<Window>)(w => Click(w, Resources.Btn_MorphCalc)));
            Click(form, button);
            Assert.True(StandIn.Pump(() => Count(form) == count, 600000), "no measurement");
        }

        static string Count(Control form)
        {
            var labels = Controls(form).OfType<Label>().ToList();
            return labels[labels.FindIndex(l => l.Text == Resources.Lab_NoMeasurements) + 1].Text;
        }

        static Vector Lab(Vector xyz, Vector white) => new ColorCalcLab(white).XyzToLab(xyz);
        static Vector Expected(Vector rgb) => ColorCalc.SrgbToXYZ(HeMe.NewVect3(Q(Tint(0, rgb[0])), Q(Tint(1, rgb[1])), Q(Tint(2, rgb[2]))));
        static double Q(double x) => Math.Round(255 * x) / 255;

        static double[] Lcms(byte[] icc, double[] input, bool toDevice)
        {
            var prof = NativeMethods.cmsOpenProfileFromMem(icc, (uint)icc.Length);
            Assert.NotEqual(IntPtr.Zero, prof);
            var xyz = NativeMethods.cmsCreateXYZProfile();
            var t = toDevice ? NativeMethods.cmsCreateTransform(xyz, Format.TYPE_XYZ_DBL, prof, Format.TYPE_RGB_DBL, Intent.INTENT_RELATIVE_COLORIMETRIC, 0)
                             : NativeMethods.cmsCreateTransform(prof, Format.TYPE_RGB_DBL, xyz, Format.TYPE_XYZ_DBL, Intent.INTENT_RELATIVE_COLORIMETRIC, 0);
            Assert.NotEqual(IntPtr.Zero, t);
            var result = new double[input.Length];
            NativeMethods.cmsDoTransform(t, input, result, (uint)input.Length / 3);
            NativeMethods.cmsDeleteTransform(t);
            NativeMethods.cmsCloseProfile(xyz);
            NativeMethods.cmsCloseProfile(prof);
            return result;
        }

        [Fact]
        public void Evaluate_TintedChartPhoto_GivesProfileThatReproducesIt()
        {
            var m = tinted.Value;
            output.WriteLine($"profile in {m.Ms} ms");
            var grid = Enumerable.Range(0, 1000).Select(i => HeMe.NewVect3(i / 100 / 9.0, i / 10 % 10 / 9.0, i % 10 / 9.0)).ToList();
            var d50 = new WhitePoint(WhitePoint.WPType.D50White).Xyz;
            var white = Expected(HeMe.NewVect3(1, 1, 1));
            var xyz = Lcms(m.Icc, grid.SelectMany(v => (double[])v).ToArray(), false);
            var dE = grid.Select((v, i) => (Lab(new Vector(xyz.Skip(3 * i).Take(3).ToArray()), d50) - Lab(Expected(v), white)).Norm()).ToList();
            output.WriteLine($"dE mean {dE.Average()} max {dE.Max()} at {grid[dE.IndexOf(dE.Max())]}");
            var expXyz = grid.SelectMany(v => (double[])(Lab(Expected(v), white) is var l ? new ColorCalcLab(d50).LabToXyz(l) : null)).ToArray();
            var dev = Lcms(m.Icc, expXyz, true);
            var dd = grid.Select((v, i) => (new Vector(dev.Skip(3 * i).Take(3).ToArray()) - v).Norm()).ToList();
            output.WriteLine($"dev mean {dd.Average()} max {dd.Max()} at {grid[dd.IndexOf(dd.Max())]}");
            var p = new IccProfile(); p.ReadProfile(new MemoryStream(m.Icc));
            foreach (var t in p.Tags) output.WriteLine(t.SigTagName + " " + t.GetType().Name + (t is IccTagDesc d ? d.Text : t is IccTagXYZ x ? x.Xyz.ToString() : ""));
            output.WriteLine("white " + white);
            output.WriteLine(m.Form.Vm.Description);
            foreach (var l in StandIn.Log) output.WriteLine(l);
        }
    }
}
