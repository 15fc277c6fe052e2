/*
 * Lets the user choose where the calibration file is saved. A button opens a save dialog filtered
 * to .pcf files, and on OK the path goes into VM.FileName and the status advances to NameSelFin.
 */
using System;
using Eto.Forms;
using WelviMex.Basic;
using WelviMex.Common;

namespace WelviMex.Profiler
{
	public class PanelFileName : ProfilerPanel
	{
		Button btnFileName;

		public PanelFileName (FormEtoProfiler parent) : base (parent)
		{
			InitializeComponent ();

			btnFileName.Click += BtnFileName_Click;
		}

		void BtnFileName_Click (object sender, EventArgs e)
		{
			FileDialog fileDlg = new SaveFileDialog ();

			fileDlg.Filters.Add (new FileFilter (global::WelviMex.Basic.Properties.Resources.Filter_CalibrationFiles,
				"*.pcf"));

			// The suggested name comes from the chosen file name once one exists, and otherwise
			// from the printer name.
			var baseForChartNameCreation = (VM.HasName) ? VM.FileName : VM.PrinterName;

			FormEtoProfiler.SetFileNameAndDirInFileDialog (fileDlg, baseForChartNameCreation);

			if (fileDlg.ShowDialog (Parent) == DialogResult.Ok) {
				VM.FileName = fileDlg.FileName;
				VM.AdaptStatus (PrintConfig.enmStatus.NameSelFin);
			}
		}

		void InitializeComponent ()
		{
			btnFileName = new Button {Text = Resources.Btn_FileName};

			var ret = new StackLayout {
				Spacing = LBEtoCommon.Spacing.Height,
				Items = {
					Resources.Lab_PanFileName,
					btnFileName,
				}
			};

			Content = ret;
		}
	}
}
