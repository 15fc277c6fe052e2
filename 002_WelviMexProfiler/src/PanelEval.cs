/*
 * Provides the evaluation panel, where the user adds measurements from image files or deletes
 * them. Either measure button opens a file dialog, then passes the chosen file to
 * DoMeasureAsync(string). That method shows a morphing dialog, then runs the view model's
 * measurement and ICC generation on a worker thread while a progress form is updated on the UI
 * thread. Button enablement and the count label are bound to the view model's measurement counters
 * once the panel is shown.
 */
namespace WelviMex.Profiler {
	using WelviMex.Basic;
	using WelviMex.Common;
	using WelviMex.ProfilerBasic;
	using System;
	using System.Threading.Tasks;
	using Eto.Forms;
	using System.Threading;

	//	*******************************************
	//	*******************************************

	public class PanelEval : ProfilerPanel {
		/// <summary>
		/// Both measure buttons start the same flow; the bindings in PanelEval_Shown make the first
		/// usable only before any measurement exists and the second only after.
		/// </summary>
		private Button btnMeasure = new Button() { Text = Resources.Btn_MeasureInEval };
		private Button btnMeasure2 = new Button() { Text = Resources.Btn_Measure2InEval };
		private Button btnDelete = new Button() { Text = Resources.Btn_DeleteInEval };
		private Button btnDeleteAll = new Button() { Text = Resources.Btn_DeleteAllInEval };
		private Label labNoOfMeasurements = new Label() { Text = Resources.Lab_NoMeasurements };
		private Label labNoOfMeasurementsN = new Label();

		public PanelEval(FormEtoProfiler parent) : base(parent) {
			InitializeComponent();
			this.Shown += PanelEval_Shown;

			btnMeasure.Click += async (sender, e) => await DoMeasureAsync();
			btnMeasure2.Click += async (sender, e) => await DoMeasureAsync();
			btnDelete.Click += (sender, e) => VM.DeleteLastMeasurement();
			btnDeleteAll.Click += (sender, e) => VM.DeleteAllMeasurements();
		}

		//  ***********************************************

		private async Task DoMeasureAsync() {
			using (FileDialog dlg = new OpenFileDialog()) {
				dlg.Filters.Add(GlobalCnsts.FilterAllImgIncRaw);
				dlg.Filters.Add(GlobalCnsts.FilterAll);
				if (!string.IsNullOrEmpty(VM.LastMeasurementFileName)) {
					// Opens the dialog in the folder of the previously measured file, when there
					// is one.
					dlg.Directory = new Uri(System.IO.Path.GetDirectoryName(VM.LastMeasurementFileName));
				}

				if (dlg.ShowDialog(this.Parent) == DialogResult.Ok) {
					// An empty file name is ignored even when the dialog returns Ok.
					if (dlg.FileName.Length > 0) await DoMeasureAsync(dlg.FileName);
				}
			}
		}

		public async Task DoMeasureAsync(string fileName) {
			// Runs before the morphing dialog, so it is called even if the user later cancels.
			this.VM.PrepareMeasurement();

			FormEtoProgress formProgress = null;
			try {
				// Image options dialog
				LBBitmapCM image = new LBBitmapCM(fileName, 1600d);

				FormEtoMorphing formMorph = new FormEtoMorphing(VM.LastMorphing, VM.LastFieldSize, 
						image.Bitmap.NativeBitmap, VM.LastChart, VM.FileName, fileName);
				formMorph.ShowModal();
				// Stored whether or not the dialog was confirmed, so the morphing settings carry
				// over to the next measurement.
				this.VM.LastMorphing = formMorph.Morphing;

				// ----------

				if (formMorph.DialogResult == DialogResult.Ok) {
					// The field size, unlike the morphing, is kept only on Ok.
					this.VM.LastFieldSize = formMorph.RelFieldSizeEdge;

					formProgress = new FormEtoProgress(Resources.Lab_ProgressICC, Resources.Head_ProgressICC);
					formProgress.Owner = this.ParentWindow;
					formProgress.Show();

					formProgress.Maximum = 100;

					// Progress bar items
					ProgressItem progressMeasure = new ProgressItem(10);
					formProgress.AddProgressItem(progressMeasure);

					// Create icc profile
					GenIccProfile iccGenerator = new GenIccProfile();
					formProgress.AddProgressItem(iccGenerator.progress0Prep);
					formProgress.AddProgressItem(iccGenerator.progress1Prep);
					formProgress.AddProgressItem(iccGenerator.progress0InG);
					formProgress.AddProgressItem(iccGenerator.progress1InG);
					formProgress.AddProgressItem(iccGenerator.progress0GM);
					formProgress.AddProgressItem(iccGenerator.progress1GM);
					formProgress.AddProgressItem(iccGenerator.progress0Post);
					formProgress.AddProgressItem(iccGenerator.progress1Post);

					// Captured on the UI thread before Task.Run, because inside the worker the
					// current context differs. The callback sleeps 100 ms on the worker, then
					// posts the progress refresh back to the UI thread.
					var sc = SynchronizationContext.Current;
					await Task.Run(() => this.VM.DoMeasureAndGenICC(image, fileName, iccGenerator, 
							progressMeasure, delegate () { System.Threading.Thread.Sleep(100);
							sc.Post(e => formProgress.UpdateProgress(), null);})); 
				}
			} catch (Exception ex) {
				// Catches failures from loading the image, the dialogs, and the background work,
				// which the await rethrows here.
				HeMe.ExceptionMessageBox(ex, Resources.Error_UnableToOpenImageFile, Resources.Error_colymp);
			}

			// Runs after success or failure. formProgress is still null if the dialog was
			// cancelled or an error came before it was created.
			formProgress?.Close();
			// Refreshes the bound controls so the new measurement count and button states appear.
			ParentWindow.UpdateBindings(BindingUpdateMode.Destination);
		}

		//  ***********************************************

		private void InitializeComponent() {
			StackLayout slOuter;
			this.Content = (slOuter = new StackLayout() { Spacing = LBEtoCommon.Spacing.Height });

				// 1st measure
				slOuter.Items.Add(Resources.Lab_PanEval1);

				slOuter.Items.Add(new StackLayout() {
					Orientation = Orientation.Horizontal, VerticalContentAlignment = VerticalAlignment.Center, 
					Spacing = LBEtoCommon.Spacing.Width,
					Items = {
						btnMeasure, labNoOfMeasurements, labNoOfMeasurementsN
				}});

				// >2 measures
				slOuter.Items.Add(Resources.Lab_PanEval2);

				slOuter.Items.Add(new StackLayout() {
					Orientation = Orientation.Horizontal, VerticalContentAlignment = VerticalAlignment.Center, 
					Spacing = LBEtoCommon.Spacing.Width,
					Items = {
						btnMeasure2, btnDelete, btnDeleteAll
				}});
		}

		//  ***********************************************

		private void PanelEval_Shown(object sender, EventArgs e) {
			// data binding
			this.labNoOfMeasurementsN.TextBinding.Bind(
					Binding.Property(VM, (FormEtoProfilerViewModel m) => m.NoOfMeasurements).Convert(i => i.ToString(), null), DualBindingMode.OneWay);
			btnMeasure.Bind(c => c.Enabled, VM, m => m.NoOfMeasurementsNone, DualBindingMode.OneWay);
			btnMeasure2.Bind(c => c.Enabled, VM, m => m.NoOfMeasurementsNotNone, DualBindingMode.OneWay);
			// Deleting the last measurement needs more than one.
			btnDelete.Bind(c => c.Enabled, VM, m => m.NoOfMeasurementsMultiple, DualBindingMode.OneWay);
			btnDeleteAll.Bind(c => c.Enabled, VM, m => m.NoOfMeasurementsNotNone, DualBindingMode.OneWay);
		}

		//  ***********************************************

		#region Event handlers

		// --------

		private async void btnMeasure_Click(object sender, EventArgs e) {
			await DoMeasureAsync();
		}

		// --------

		private async void btnMeasure2_Click(object sender, EventArgs e) {
			await DoMeasureAsync();
		}

		// --------

		private void btnDelete_Click(object sender, EventArgs e) {
			this.VM.DeleteLastMeasurement();
		}

		// --------

		private void btnDeleteAll_Click(object sender, EventArgs e) {
			this.VM.DeleteAllMeasurements();
		}
		#endregion
	}
}
