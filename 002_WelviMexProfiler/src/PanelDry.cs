/*
 * Counts down the dry time after the last print: a timer that ticks once a second turns the
 * seconds since VM.TimeOfLastPrint into a progress bar value and an mm:ss label of the time left.
 * Each time the panel is shown, it binds the controls' Enabled state to VM.StatusShowDry and
 * listens for that property to change, which starts or stops the timer. The status advances to
 * PhotoFin once 420 seconds have passed or when the skip box changes.
 */
using System;
using Eto.Forms;
using WelviMex.Basic;
using WelviMex.Common;

namespace WelviMex.Profiler
{
	public class PanelDry : ProfilerPanel
	{
		UITimer timerDry = new UITimer ();
		ProgressBar progDrySeconds = new ProgressBar { Width = 150 };
		CheckBox cbSkipDry = new CheckBox { Text = Resources.Lab_SkipDry };
		Label labDryMinutes = new Label ();


		public PanelDry (FormEtoProfiler parent) : base (parent)
		{
			InitializeComponent ();

			cbSkipDry.CheckedChanged += CbSkipDry_CheckedChanged;

			// Eto's UITimer interval is in seconds, so the bar and label refresh once a second.
			timerDry.Interval = 1.0;
			timerDry.Elapsed += Timer_Tick;

			// This is the same 420-second limit as in UpdateTimeLabel, so the bar fills exactly
			// when the countdown reaches zero.
			progDrySeconds.MaxValue = 420;

			Shown += Handle_Shown;
		}


		void VM_PropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "StatusShowDry") {
				UpdateTimeLabel ();
				StartOrStopTimer ();
			}
		}

		void StartOrStopTimer ()
		{
			if (VM.StatusShowDry) {
				timerDry.Start ();
			} else {
				timerDry.Stop ();
			}
		}

		void Handle_Shown (object sender, EventArgs e)
		{
			// Bindings of an earlier show are removed first, so only one of each stays.
			cbSkipDry.Unbind ();
			labDryMinutes.Unbind ();
			progDrySeconds.Unbind ();
			cbSkipDry.Bind (c => c.Enabled, VM, m => m.StatusShowDry);
			labDryMinutes.Bind (c => c.Enabled, VM, m => m.StatusShowDry);
			progDrySeconds.Bind (c => c.Enabled, VM, m => m.StatusShowDry);

			// Subscribed only when shown; removed first, so showing the panel again does not add
			// another handler.
			VM.PropertyChanged -= VM_PropertyChanged;
			VM.PropertyChanged += VM_PropertyChanged;
			StartOrStopTimer ();
		}

		/// <summary>
		/// This fires on both checking and unchecking, and either way the status moves to PhotoFin,
		/// the same step Timer_Tick takes when the time runs out.
		/// </summary>
		void CbSkipDry_CheckedChanged (object sender, EventArgs e)
		{
			// Dialog for "Skip Dry Time" was checked
			VM.AdaptStatus (PrintConfig.enmStatus.PhotoFin);
		}

		bool UpdateTimeLabel ()
		{
			// Return true if dry time has elapsed.

			var actTime = DateTime.Now;

			var span = actTime - VM.TimeOfLastPrint;
			// Example: 100 s after the last print, the bar shows 100 and the label shows " 05:20".
			// After 420 s the label shows the finished text instead.
			if (span.TotalSeconds <= 420) {
				progDrySeconds.Value = (int)span.TotalSeconds;

				span = TimeSpan.FromSeconds (420) - span;

				labDryMinutes.Text = " " + span.Minutes.ToString ("00") +
					":" + span.Seconds.ToString ("00");
				return false;
			} else {
				labDryMinutes.Text = Resources.Lab_Dry;
				return true;
			}
		}


		void Timer_Tick (object sender, EventArgs e)
		{
			if (UpdateTimeLabel ()) {
				VM.AdaptStatus (PrintConfig.enmStatus.PhotoFin);
			}
		}

		void InitializeComponent ()
		{
			var ret = new StackLayout {
				Spacing = LBEtoCommon.Spacing.Height,
				Items = {
					Resources.Lab_PanDry1,
					new StackLayout {
						Orientation = Orientation.Horizontal,
						VerticalContentAlignment = VerticalAlignment.Top,
						Spacing = LBEtoCommon.Spacing.Width,
						Items = {
							progDrySeconds,
							labDryMinutes,
						},
					},
					cbSkipDry
				}
			};

			Content = ret;
		}
	}
}
