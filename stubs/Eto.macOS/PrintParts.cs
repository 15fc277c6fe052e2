// Stand-in for Eto's Mac platform: printing (Eto.Mac's PrintSettingsHandler over NSPrintInfo,
// PrintDialogHandler over NSPrintPanel and PrintDocumentHandler). The printer is a device: each
// printed page is drawn on a page-sized bitmap (A4 at 72 dpi) and saved as a PNG into the folder
// named by the environment variable COLYMP_PRINTER_DIR (default: <temp>/colymp-printer).
using System;
using System.IO;
using AppKit;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Mac
{
    public class PrintSettingsHandler : WidgetHandler<NSPrintInfo, PrintSettings>, PrintSettings.IHandler
    {
        protected override NSPrintInfo CreateControl() => new NSPrintInfo();

        /// <summary>
        /// Unlike Eto.Mac, which keeps these settings in the NSPrintInfo, they live only in the
        /// handler and never reach the control.
        /// </summary>
        public int Copies { get; set; } = 1;

        public Range<int> MaximumPageRange { get; set; }

        public Range<int> SelectedPageRange { get; set; }

        public PrintSelection PrintSelection { get; set; }

        public PageOrientation Orientation { get; set; }

        public bool Collate { get; set; } = true;

        public bool Reverse { get; set; }
    }

    internal class PrintDialogPart : HandlerPart
    {
        NSPrintPanel panel;

        /// <summary>
        /// The panel is only created here; ShowDialog never runs it.
        /// </summary>
        public override object ControlObject => panel ?? (panel = new NSPrintPanel());

        public PrintSettings PrintSettings
        {
            get
            {
                if (!(Bag["PrintSettings"] is PrintSettings settings))
                    Bag["PrintSettings"] = settings = new PrintSettings();
                return settings;
            }
        }

        public DialogResult ShowDialog(Window parent)
        {
            // Unlike Eto.Mac's modal print panel, nothing is shown: the answer is the next queued
            // DialogResult, else Cancel.
            var result = StandIn.Take(a => a is DialogResult) is DialogResult given ? given : DialogResult.Cancel;
            StandIn.Say($"PrintDialog \"{(PrintSettings.ControlObject as NSPrintInfo)?.Printer?.Name}\" -> {result}");
            return result;
        }
    }

    internal class PrintDocumentPart : HandlerPart
    {
        public void Print()
        {
            var document = (PrintDocument)Widget;
            var callback = (PrintDocument.ICallback)Callback;
            var size = (Bag["PrintSettings"] as PrintSettings)?.Orientation == PageOrientation.Landscape ? new Size(842, 595) : new Size(595, 842);
            var folder = Environment.GetEnvironmentVariable("COLYMP_PRINTER_DIR");
            if (string.IsNullOrEmpty(folder))
                folder = Path.Combine(Path.GetTempPath(), "colymp-printer");
            Directory.CreateDirectory(folder);
            var name = Bag["Name"] as string;
            name = string.IsNullOrEmpty(name) ? "page" : Path.GetFileNameWithoutExtension(name);
            var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff");
            callback.OnPrinting(document, EventArgs.Empty);
            for (int page = 0; page < (int)Bag["PageCount"]; page++)
            {
                using (var bitmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppRgba))
                {
                    using (var graphics = new Graphics(bitmap))
                    {
                        graphics.FillRectangle(Colors.White, 0, 0, size.Width, size.Height);
                        callback.OnPrintPage(document, new PrintPageEventArgs(graphics, size, page));
                    }
                    var file = Path.Combine(folder, $"{name}-{stamp}-{page + 1}.png");
                    bitmap.Save(file, ImageFormat.Png);
                    StandIn.Say("print: " + file);
                }
            }
            callback.OnPrinted(document, EventArgs.Empty);
        }
    }
}
