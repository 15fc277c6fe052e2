/*
 * Walks the wizard's first pages, which are choosing a printer, naming the file, printing and
 * exporting the chart, and waiting for it to dry. Each test opens the main window, sets the status
 * with AdaptStatus where needed, and moves to a page with the Next button. It then presses the
 * page's button with a queued dialog answer and checks Vm.Status, the Next button, labels or the
 * written files. Printed pages go to the shared PrinterDir, so the print test compares file counts
 * rather than expecting an empty folder.
 */
using BitMiracle.LibTiff.Classic;
using Eto.Forms;
using Eto.Mac;
using WelviMex.Common;
using WelviMex.Profiler;
using static colymp.Tests.TestApp;

namespace colymp.Tests
{
    /// <summary>Jobs J2-J6: the wizard's first pages, each through its own action.</summary>
    public class WizardTests
    {
        // Opens the main window on a page that the given status makes reachable.
        static FormEtoProfiler OpenOnPage(PrintConfig.enmStatus status, int page)
        {
            var form = OpenMainWindow();
            // The status makes the pages up to the target reachable, and each Next click moves one
            // page forward; page 1 is the file name page and page 2 the print page.
            form.Vm.AdaptStatus(status);
            for (int i = 0; i < page; i++)
                Next(form);
            return form;
        }

        [Fact]
        public void PrinterPage_OkInPrintDialogOpensNextPage_CancelDoesNot()
        {
            var form = OpenMainWindow();
            // On a fresh start Next stays disabled until the print dialog has been confirmed.
            Assert.False(IsEnabled(form, Resources.Btn_MainNext));

            // A cancelled print dialog must leave the status at Start.
            StandIn.Answer(DialogResult.Cancel);
            Click(form, Resources.Btn_PanPrinter);
            Assert.Equal(PrintConfig.enmStatus.Start, form.Vm.Status);

            StandIn.Answer(DialogResult.Ok);
            Click(form, Resources.Btn_PanPrinter);
            Assert.Equal(PrintConfig.enmStatus.PrinterSettFin, form.Vm.Status);
            Assert.True(IsEnabled(form, Resources.Btn_MainNext));
            form.Close();
        }

        [Fact]
        public void GenericRgbWarning_FollowsColourMatchingOfPrinterSettings()
        {
            var form = OpenMainWindow();
            var warning = Find<Label>(form, Resources.Warn_OutputNotGenericRGB);
            Assert.True(warning.Visible);

            var profile = Path.Combine(Scratch, "generic.icc");
            // Writes the Generic RGB ICC profile data to a file that the printer settings can
            // point to.
            File.WriteAllBytes(profile, AppKit.NSColorSpace.GenericRGBColorSpace.ICCProfileData.ToArray());
            var settings = ((AppKit.NSPrintInfo)form.Vm.PrintSettings.ControlObject).PrintSettings;
            var custom = new Foundation.NSMutableDictionary();
            custom["profile"] = new Foundation.NSString(profile);
            // Sets a custom profile in the print settings, so confirming the printer dialog must
            // hide the warning.
            settings["PMCustomProfileDictionaryStr"] = custom;
            StandIn.Answer(DialogResult.Ok);
            Click(form, Resources.Btn_PanPrinter);
            Assert.False(warning.Visible);

            // Vendor colour matching shows the warning again even though the profile is still set.
            settings["AP_ColorMatchingMode"] = new Foundation.NSString("AP_VendorColorMatching");
            StandIn.Answer(DialogResult.Ok);
            Click(form, Resources.Btn_PanPrinter);
            Assert.True(warning.Visible);
            form.Close();
        }

        [Fact]
        public void FileNamePage_ChosenNameNamesTheCalibration_CancelChangesNothing()
        {
            var form = OpenOnPage(PrintConfig.enmStatus.PrinterSettFin, 1);
            StandIn.Answer(DialogResult.Cancel);
            Click(form, Resources.Btn_FileName);
            // A cancelled save dialog sets no name and keeps the status.
            Assert.False(form.Vm.HasName);
            Assert.Equal(PrintConfig.enmStatus.PrinterSettFin, form.Vm.Status);

            var name = Path.Combine(Scratch, "MyPrinter.pcf");
            StandIn.Answer(name);
            Click(form, Resources.Btn_FileName);
            Assert.Equal(name, form.Vm.FileName);
            // The chosen full path also becomes the window title.
            Assert.Equal(name, form.Title);
            Assert.Equal(PrintConfig.enmStatus.NameSelFin, form.Vm.Status);
            Assert.True(IsEnabled(form, Resources.Btn_MainNext));
            form.Close();
        }

        [Fact]
        public void PrintPage_PrintsChartOnPrinterAndExportsTiffWith150Dpi()
        {
            var form = OpenOnPage(PrintConfig.enmStatus.NameSelFin, 2);
            var chart = form.Vm.Bitmap.NativeBitmap;
            // The printer folder may not exist yet or may hold pages from earlier tests, so the
            // files are counted before printing.
            var before = Directory.Exists(PrinterDir) ? Directory.GetFiles(PrinterDir).Length : 0;

            Click(form, Resources.Btn_PanPrint);
            // The newest file by write time is taken as the page just printed.
            var page = new Eto.Drawing.Bitmap(Directory.GetFiles(PrinterDir).OrderBy(File.GetLastWriteTimeUtc).Last());
            Assert.Equal(before + 1, Directory.GetFiles(PrinterDir).Length);
            // The landscape chart is turned onto the portrait page and fills 80 % of it.
            Assert.True(chart.Width > chart.Height && page.Height > page.Width);
            // The page centre must be covered by the chart, and a row at one twentieth of the page
            // height must lie in the white margin outside it.
            Assert.NotEqual(Eto.Drawing.Colors.White.ToArgb(), page.GetPixel(page.Width / 2, page.Height / 2).ToArgb());
            Assert.Equal(Eto.Drawing.Colors.White.ToArgb(), page.GetPixel(page.Width / 2, page.Height / 20).ToArgb());
            Assert.Contains(Resources.Desc_CaliChartPrinted, form.Vm.Description);
            Assert.Equal(PrintConfig.enmStatus.PrintFin, form.Vm.Status);

            var tiff = Path.Combine(Scratch, "chart.tif");
            StandIn.Answer(tiff);
            Click(form, Resources.Btn_PanExport);
            Assert.Contains(Resources.Desc_CaliChartExported, form.Vm.Description);
            using (var t = Tiff.Open(tiff, "r"))
            {
                // The exported width must equal the chart's width, and both resolution tags must
                // be 150 dots per inch.
                Assert.Equal(chart.Width, t.GetField(TiffTag.IMAGEWIDTH)[0].ToInt());
                Assert.Equal(150f, t.GetField(TiffTag.XRESOLUTION)[0].ToFloat());
                Assert.Equal(150f, t.GetField(TiffTag.YRESOLUTION)[0].ToFloat());
            }
            var exported = new Eto.Drawing.Bitmap(tiff);
            var patch = new Eto.Drawing.Point(chart.Width / 3, chart.Height / 2);
            // A pixel at one third of the width and half of the height must match the chart
            // exactly, so the export does not change its colours.
            Assert.Equal(chart.GetPixel(patch.X, patch.Y).ToArgb(), exported.GetPixel(patch.X, patch.Y).ToArgb());
            form.Close();
        }

        [Fact]
        public void DryPage_CountsDownSevenMinutes_SkipOrTimeOutOpensPhotoPage()
        {
            var form = OpenOnPage(PrintConfig.enmStatus.NameSelFin, 2);
            // Dating the print 100 seconds back means seven minutes minus 100 s leaves 320 s, so
            // the label should read about 05:20.
            form.Vm.SetTimeOfPrintChart(DateTime.Now.AddSeconds(-100), "printed");
            Next(form);
            var progress = Controls(form).OfType<ProgressBar>().Single();
            // The progress bar starts at about the 100 seconds already passed, allowing a few
            // extra for timer ticks during the wait.
            StandIn.Pump(() => progress.Value >= 100, 3000);
            Assert.InRange(progress.Value, 100, 110);
            Assert.Contains(Controls(form).OfType<Label>(), l => System.Text.RegularExpressions.Regex.IsMatch(l.Text, @"^ 05:[12]\d$"));
            Assert.Equal(PrintConfig.enmStatus.PrintFin, form.Vm.Status);

            // Ticking the skip box ends the wait at once and moves the status to PhotoFin.
            Controls(form).OfType<CheckBox>().Single(c => c.Text == Resources.Lab_SkipDry).Checked = true;
            StandIn.Pump();
            Assert.Equal(PrintConfig.enmStatus.PhotoFin, form.Vm.Status);
            form.Close();

            form = OpenOnPage(PrintConfig.enmStatus.NameSelFin, 2);
            // A print dated eight minutes back is past the seven-minute wait, so the page must
            // reach PhotoFin by itself within 3 s.
            form.Vm.SetTimeOfPrintChart(DateTime.Now.AddMinutes(-8), "printed");
            Next(form);
            Assert.True(StandIn.Pump(() => form.Vm.Status == PrintConfig.enmStatus.PhotoFin, 3000));
            Next(form);
            Assert.Contains(Controls(form).OfType<Label>(), l => l.Text == Resources.Lab_PanPhoto);
            Assert.True(IsEnabled(form, Resources.Btn_MainNext));
            form.Close();
        }
    }
}
