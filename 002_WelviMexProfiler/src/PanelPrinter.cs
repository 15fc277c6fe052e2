/*
 * Panel with a button that opens the print dialog for the view model's settings, a red warning
 * shown while those settings are not Generic RGB, and a label filled only in beta builds.
 * Confirming the dialog advances the view model's status and makes the warning re-evaluate.
 */
using System;
using AppKit;
using Eto.Forms;
using WelviMex.Common;
using WelviMex.MultiPlatformUI.Properties;

namespace WelviMex.Profiler
{
	public class PanelPrinter : ProfilerPanel
	{
		private Button btPrinter;
		private Label labWaringRGBColorSync;
		private Label labTestVersion;

		public PanelPrinter(FormEtoProfiler parent) : base(parent)
		{
			btPrinter = new Button() { Text = Resources.Btn_PanPrinter};
			labWaringRGBColorSync = new Label() { Text = Resources.Warn_OutputNotGenericRGB, TextColor = Eto.Drawing.Colors.Red};
			labTestVersion = new Label();
			InitializeComponent();
			if (LiPo.IsBetaTestVersion)
				labTestVersion.Text = string.Format(MultiPlatformUI.Properties.Resources.Lab_TestVersion,
					LiPo.BetaTestPeriod?.ToLongDateString());
			btPrinter.Click += BtPrinter_Click;
            Shown += PanelPrinter_Shown;
		}

        private void BtPrinter_Click(object sender, EventArgs e)
		{
			var printDialog = new PrintDialog { PrintSettings = VM.PrintSettings };
			if (printDialog.ControlObject is NSPrintPanel panel)
				panel.DefaultButtonTitle = Resources.Btn_PrintInPrintDlg;
			if (printDialog.ShowDialog(Parent) == DialogResult.Ok)
			{
				// The result of AdaptStatus is ignored, so the warning is refreshed even when the
				// status cannot move.
				VM.AdaptStatus(WelviMex.Common.PrintConfig.enmStatus.PrinterSettFin);
				VM.PrintSettingsChanged();
			}
		}

		private void InitializeComponent()
		{
			Content = new StackLayout()
			{
				Spacing = LBEtoCommon.Spacing.Height,
				Items = {
					Resources.Lab_PanPrinter,
					btPrinter,
					labWaringRGBColorSync,
					labTestVersion
				}
			};
		}

		private void PanelPrinter_Shown(object sender, EventArgs e)
		{
            labWaringRGBColorSync.Bind(c => c.Visible, VM, m => m.IsNotGenericRGBInSettings, DualBindingMode.OneWay);
        }
	}
}
