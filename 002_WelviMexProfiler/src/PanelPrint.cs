/*
 * Previews the measurement chart bitmap and either prints it or exports it as TIFF. Printing
 * builds a one-page PrintDocument from VM.PrintSettings, and its page handler draws the bitmap
 * through PrintPageBitmap. After printing, the print time is recorded and the status advances to
 * PrintFin. Exporting records the time and keeps the path as the next export's suggested name.
 */
using System;
using Eto.Drawing;
using Eto.Forms;
using WelviMex.Basic;
using WelviMex.Common;

namespace WelviMex.Profiler
{
	public class PanelPrint : ProfilerPanel
	{
		ImageView pic = new ImageView ();
		Button btnPrint = new Button { Text = Resources.Btn_PanPrint };
		Button btnExport = new Button { Text = Resources.Btn_PanExport };


		public PanelPrint (FormEtoProfiler parent) : base (parent)
		{
			InitializeComponent ();

			btnPrint.Click += BtnPrint_Click;
			btnExport.Click += BtnExport_Click;

			// The preview image is set on Load, once VM is expected to hold the chart, and is
			// shown at a fixed 300x200.
			Load += (sender, e) => {
				pic.Image = VM.Bitmap.NativeBitmap;
				pic.Size = new Eto.Drawing.Size (300, 200);
			};
		}

		void BtnPrint_Click (object sender, EventArgs e)
		{
			var doc = new PrintDocument {
				PrintSettings = VM.PrintSettings
			};

			doc.PrintPage += Document_PrintPage;
			doc.Name = VM.FileName;
			doc.PageCount = 1;

			doc.Print ();

			VM.SetTimeOfPrintChart (DateTime.Now, Resources.Desc_CaliChartPrinted);
			VM.AdaptStatus (PrintConfig.enmStatus.PrintFin);
		}

		public static void PrintPageBitmap (PrintPageEventArgs e, Bitmap bmp)
		{
			// Prints bitmap filling page and keeping proportions 


			var gr = e.Graphics;

			// The error box is shown and nothing is drawn; with a zero size the scale divisions
			// below would yield infinity or NaN.
			if ((gr.ClipBounds.Height < 1) || (gr.ClipBounds.Width < 1) ||
				(bmp.Height < 1) || (bmp.Width < 1)) {
				HeMe.ExceptionMessageBox (new Exception (Resources.Error_0Size));
				return;
			}

			Bitmap rotated = null;
			// The bitmap is rotated only when its orientation differs from the page's, so both are
			// portrait or both landscape.
			if ((gr.ClipBounds.Height > gr.ClipBounds.Width) != (bmp.Height > bmp.Width)) {
				bmp = rotated = RotateBitmap (bmp);
			}

			var scaleX1 = gr.ClipBounds.Height / bmp.Height;
			var scaleY1 = gr.ClipBounds.Width / bmp.Width;
			// Example: a page clip of 200 wide by 280 high and a bitmap of 1000x1400 give 0.2 for
			// both ratios. The scale is then 0.16, so the image is drawn at 160x224 with its
			// corner at (20, 28).
			var scale = Math.Min (scaleX1, scaleY1) * 0.8f;

			var height = scale * bmp.Height; // mm
			var width = scale * bmp.Width; // mm

			var dstRect = new RectangleF (
				  gr.ClipBounds.Width / 2f - width / 2f,
				  gr.ClipBounds.Height / 2f - height / 2f,
				  width,
				  height);

			gr.DrawImage (bmp, dstRect);
			rotated?.Dispose ();
		}

		void Document_PrintPage (object sender, PrintPageEventArgs e)
		{
			PrintPageBitmap (e, VM.Bitmap.NativeBitmap);
		}


		void BtnExport_Click (object sender, EventArgs e)
		{
			FileDialog fileDlg = new SaveFileDialog ();

			fileDlg.Filters.Add (GlobalCnsts.FilterTiff);

			if (string.IsNullOrEmpty (VM.LastMeasurementChartExportFileName)) {
				fileDlg.FileName = System.IO.Path.GetFileNameWithoutExtension (VM.FileName);
			} else {
				FormEtoProfiler.SetFileNameAndDirInFileDialog (fileDlg,
					VM.LastMeasurementChartExportFileName);
			}

			if (fileDlg.ShowDialog (Parent) == DialogResult.Ok
				&& (fileDlg.FileName.Length > 0)) {

				VM.Bitmap.SaveAsTiff (fileDlg.FileName);

				VM.LastMeasurementChartExportFileName = fileDlg.FileName;

				VM.SetTimeOfPrintChart (DateTime.Now, Resources.Desc_CaliChartExported);
			}
		}

		public static Bitmap RotateBitmap (Bitmap original)
		{
			// The width and height are swapped. Rotating by 270 and drawing at -Width maps the
			// original x range onto the new y range, so the turned image fills the canvas exactly.
			var ret = new Bitmap (original.Height, original.Width, PixelFormat.Format32bppRgba);
			using (var g = new Graphics (ret)) {
				g.RotateTransform (270f);
				g.DrawImage (original, -original.Width, 0);
			}

			return ret;
		}


		void InitializeComponent ()
		{
			var ret = new StackLayout {
				Spacing = LBEtoCommon.Spacing.Height,
				Items = {
					Resources.Lab_PanPrint,
					pic,
					btnPrint,
					btnExport,
				}
			};
			Content = ret;
		}
	}
}
