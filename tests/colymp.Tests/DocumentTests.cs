/*
 * Drives the main profiler window through its File menu, the recent-files submenu, the
 * save-changes question and drag and drop, and checks the document's state after each action.
 * Replies to dialogs are queued with StandIn.Answer before the action that opens them, and
 * StandIn.Log is searched afterwards for the questions and messages that were shown. Step and Drop
 * call the Eto control callbacks directly, then pump the run loop so that queued UI work finishes
 * before any assertion. Documents are saved into one shared docs folder under Scratch, and later
 * steps reopen them from there.
 */
using AppKit;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Eto.Mac;
using Foundation;
using WelviMex.Common;
using WelviMex.Profiler;
using WelviMex.ProfilerBasic;
using static colymp.Tests.TestApp;

namespace colymp.Tests
{
    /// <summary>Jobs J9-J10: the calibration document through the File menu, recent files, closing and drag and drop.</summary>
    public class DocumentTests
    {
        /// <summary>
        /// CreateDirectory returns the existing folder when it is already there, so repeated runs
        /// reuse it.
        /// </summary>
        static readonly string Docs = Directory.CreateDirectory(Path.Combine(Scratch, "docs")).FullName;

        /// <summary>
        /// Goes from the Eto print settings to the native NSPrintInfo and returns its mutable
        /// settings dictionary. A test can plant its own key there and later see whether the key
        /// survived a save and an open.
        /// </summary>
        static NSMutableDictionary PrintSettings(FormEtoProfiler form) => ((NSPrintInfo)form.Vm.PrintSettings.ControlObject).PrintSettings;

        /// <summary>
        /// Reports which wizard page is shown by taking the runtime type of the single
        /// ProfilerPanel among the form's controls. Single throws when there are no panels or more
        /// than one.
        /// </summary>
        static Type Page(FormEtoProfiler form) => Controls(form).OfType<ProfilerPanel>().Single().GetType();

        /// <summary>
        /// True when any logged line holds the save-changes question; after StandIn.Reset it sees
        /// only questions asked since then.
        /// </summary>
        static bool Asked() => StandIn.Log.Any(l => l.Contains(WelviMex.Basic.Properties.Resources.Ask_NeedToSaveChanges));

        /// <summary>
        /// Looks through the submenus of every top-level menu, takes the first item titled
        /// Menu_OpenMRU, and yields only its entries that end in ".pcf". Entries of that submenu
        /// that are not file names are dropped this way.
        /// </summary>
        static IEnumerable<string> Recent(FormEtoProfiler form) =>
            form.Menu.Items.OfType<ButtonMenuItem>().SelectMany(m => m.Items).OfType<ButtonMenuItem>()
                .First(m => m.Text == Resources.Menu_OpenMRU).Items.Select(m => m.Text).Where(t => t.EndsWith(".pcf"));

        static void Step(FormEtoProfiler form, string title)
        {
            // Sends a primary mouse-down through the label's callback, the same event a click on
            // that step's title raises. The pump afterwards lets the page switch finish before the
            // caller asserts.
            var label = Find<Label>(form, title);
            ((Control.ICallback)((ICallbackSource)label).Callback).OnMouseDown(label, new MouseEventArgs(MouseButtons.Primary, Keys.None, PointF.Empty));
            StandIn.Pump();
        }

        static DragEffects Drop(FormEtoProfiler form, string path) => Drop(form, new DataObject { Uris = new[] { new Uri("file://" + path) } });

        static DragEffects Drop(FormEtoProfiler form, DataObject data)
        {
            // Offering all effects leaves the decision to the form's DragEnter handler, which
            // narrows args.Effects to what it accepts.
            var args = new DragEventArgs(form, data, DragEffects.All, PointF.Empty, Keys.None, MouseButtons.Primary, null);
            var callback = (Control.ICallback)((ICallbackSource)form).Callback;
            var effects = DragEffects.None;
            // Enter and drop run together as one queued UI action, in the real order. The drop is
            // sent only when DragEnter left some effect allowed, so a refused item never reaches
            // OnDragDrop. The returned effects tell the caller whether the form accepted it.
            Application.Instance.AsyncInvoke(() =>
            {
                callback.OnDragEnter(form, args);
                effects = args.Effects;
                if (effects != DragEffects.None)
                    callback.OnDragDrop(form, args);
            });
            StandIn.Pump();
            return effects;
        }

        // J9: Save (unnamed, so through Save As), New discarding changes, Open restores description, status, page and print settings; New and Open show their own chart.
        [Fact]
        public void FileMenu_SaveChangeReopen_RestoresDocument()
        {
            var form = OpenMainWindow();
            // Ok confirms the printer setup dialog that the printer button opens.
            StandIn.Answer(DialogResult.Ok);
            Click(form, Resources.Btn_PanPrinter);
            // A key of the test's own in the native settings; reading "kept" after the reopen
            // shows that the settings are stored in the .pcf file and restored from it.
            PrintSettings(form)["ColympTest"] = new NSString("kept");
            form.Vm.Description = "round trip";
            Next(form);
            var path = Path.Combine(Docs, "a.pcf");
            // The document has no name yet, so Save asks for a path; this queued path answers that
            // dialog.
            StandIn.Answer(path);
            Menu(form, Resources.Menu_Save);
            Assert.True(File.Exists(path));
            Assert.Equal(path, form.Vm.FileName);
            Assert.False(form.Vm.HasChangedSinceNewOrLoad);

            form.Vm.Description = "changed";
            PrintSettings(form)["ColympTest"] = new NSString("changed");
            // No answers the save-changes question, so the edits are discarded and New resets the
            // status and the page.
            StandIn.Answer(DialogResult.No);
            Menu(form, Resources.Menu_New);
            Assert.Equal(PrintConfig.enmStatus.Start, form.Vm.Status);
            Assert.Equal(typeof(PanelPrinter), Page(form));

            // The log is cleared so that Asked sees only this Open. The document has just been
            // replaced by New and not edited, so Open must not ask.
            StandIn.Reset();
            StandIn.Answer(path);
            Menu(form, Resources.Menu_Open);
            Assert.False(Asked());
            Assert.Equal("round trip", form.Vm.Description);
            Assert.Equal(PrintConfig.enmStatus.PrinterSettFin, form.Vm.Status);
            Assert.Equal(typeof(PanelFileName), Page(form));
            Assert.Equal("kept", (string)(NSString)PrintSettings(form)["ColympTest"]);
            Assert.False(form.Vm.HasChangedSinceNewOrLoad);

            var chart = form.Vm.Bitmap;
            StandIn.Answer(DialogResult.No);
            Menu(form, Resources.Menu_New);
            // The first argument is read before the assignment, so this compares the old chart
            // with the new one and also moves chart on to the new bitmap.
            Assert.NotSame(chart, chart = form.Vm.Bitmap);
            // The answers are queued in the order the dialogs appear: first the save question,
            // then the open dialog.
            StandIn.Answer(DialogResult.No);
            StandIn.Answer(path);
            Menu(form, Resources.Menu_Open);
            Assert.NotSame(chart, form.Vm.Bitmap);
            StandIn.Answer(DialogResult.No);
            form.Close();
        }
    
        // J9: the save question comes only after a change; Yes saves first (a failed save keeps the document), Cancel keeps New/Open/Close/Quit from acting; Close ends and writes the recent list.
        [Fact]
        public void UnsavedChanges_AskedOnlyWhenChanged_YesSavesFirst_CancelKeeps()
        {
            var form = OpenMainWindow();
            var closed = false;
            form.Closed += (s, e) => closed = true;
            // A freshly opened window has no edits, so New must not ask the save question.
            Menu(form, Resources.Menu_New);
            Assert.False(Asked());

            form.Vm.Description = "first";
            // Cancel at the question must stop Open before it shows its file dialog and must leave
            // the description alone.
            StandIn.Answer(DialogResult.Cancel);
            Menu(form, Resources.Menu_Open);
            Assert.True(Asked());
            Assert.DoesNotContain(StandIn.Log, l => l.StartsWith(nameof(OpenFileDialog)));
            Assert.Equal("first", form.Vm.Description);

            StandIn.Answer(DialogResult.Yes);
            // Yes leads to a save into a folder that does not exist; the save fails and the
            // document must stay unchanged.
            StandIn.Answer(Path.Combine(Docs, "missing", "no.pcf"));
            Menu(form, Resources.Menu_New);
            Assert.Equal("first", form.Vm.Description);

            var path = Path.Combine(Docs, "yes.pcf");
            StandIn.Answer(DialogResult.Yes);
            StandIn.Answer(path);
            Menu(form, Resources.Menu_New);
            // The Yes answer wrote the old description to the file before New cleared Description
            // to null.
            Assert.Equal("first", ((PrintConfig)EdlDocument.Load(path)).Description);
            Assert.Null(form.Vm.Description);

            form.Vm.Description = "second";
            // Cancel at the question keeps the window open for Close and for Quit alike. Quit is
            // clicked through AsyncInvoke and then pumped.
            StandIn.Answer(DialogResult.Cancel);
            Menu(form, Resources.Menu_Close);
            StandIn.Answer(DialogResult.Cancel);
            Application.Instance.AsyncInvoke(form.Menu.QuitItem.PerformClick);
            StandIn.Pump();
            Assert.False(closed);
            Assert.Equal("second", form.Vm.Description);

            // No discards the edits, so Close goes through. Closing writes the recent list, which
            // must now hold the file saved by the Yes answer.
            StandIn.Answer(DialogResult.No);
            Menu(form, Resources.Menu_Close);
            Assert.True(closed);
            Assert.Contains(MruList.Load(GlobalCnsts.ColympMruFilePath, 25).Elements, i => i.FullPathName == path);
        }

        // J9: the recent list written on close shows after a restart; a gone entry is skipped; clear orphaned / clear; a damaged .pcf shows its error and keeps the document; damaged printer settings give default ones.
        [Fact]
        public void RecentFiles_SurviveRestart_MissingSkipped_ClearOrphanedAndClear_DamagedFileRefused()
        {
            var form = OpenMainWindow();
            var kept = Path.Combine(Docs, "kept.pcf");
            var gone = Path.Combine(Docs, "gone.pcf");
            form.Vm.Description = "kept";
            // Two Save As calls put both files on the recent list; deleting gone afterwards leaves
            // that entry pointing at a missing file.
            StandIn.Answer(kept);
            Menu(form, Resources.Menu_SaveAs);
            StandIn.Answer(gone);
            Menu(form, Resources.Menu_SaveAs);
            File.Delete(gone);
            form.Close();
            // A separate run of the program with the config folder must list kept as a menu entry,
            // so the list written on close is read at start.
            var screen = RunProgram(Path.Combine(Scratch, "config"));
            Assert.Contains($"menu \"{kept}\"", screen);

            form = OpenMainWindow();
            // A restarted window still lists the missing file. Choosing it opens nothing and
            // leaves the document unnamed.
            Assert.Contains(gone, Recent(form));
            Menu(form, gone);
            Assert.Equal(WelviMex.Basic.Properties.Resources.NewName, form.Vm.FileName);
            Menu(form, kept);
            Assert.Equal("kept", form.Vm.Description);

            var bad = Path.Combine(Docs, "bad.pcf");
            // Content that is not a document: opening it must show the load error and keep the
            // current file name and description.
            File.WriteAllText(bad, "not a calibration");
            StandIn.Answer(bad);
            Menu(form, Resources.Menu_Open);
            Assert.Contains(StandIn.Log, l => l.Contains(string.Format(WelviMex.Basic.Properties.Resources.Error_Unable_to_load_file_0, bad)));
            Assert.Equal(kept, form.Vm.FileName);
            Assert.Equal("kept", form.Vm.Description);

            var damaged = Path.Combine(Docs, "damaged.pcf");
            // One-byte printer settings cannot be read back as archived settings, yet the document
            // still opens under its path and counts as unchanged.
            new PrintConfig { Description = "damaged", PrinterSettings = new byte[] { 1 }, PrinterSettings2 = new byte[] { 1 } }.Save(damaged);
            StandIn.Answer(damaged);
            Menu(form, Resources.Menu_Open);
            Assert.Equal(damaged, form.Title);
            Assert.False(form.Vm.HasChangedSinceNewOrLoad);

            // Clear orphaned removes only entries whose file is missing; the plain clear empties
            // the list.
            Menu(form, Resources.Menu_ClearOrphanedMRU);
            Assert.Contains(kept, Recent(form));
            Assert.DoesNotContain(gone, Recent(form));
            Menu(form, Resources.Menu_ClearMRU);
            Assert.Empty(Recent(form));
            form.Close();
        }

        // J10: a dropped .pcf opens with its measurement and ICC data; an image loads as the sample on export and opens the morphing dialog on evaluate; other drops, plain text too, are refused.
        [Fact]
        public void DragAndDrop_PcfOpens_ImageMeasuredOnEvalLoadedOnExport_OthersRefused()
        {
            var path = Path.Combine(Docs, "measured.pcf");
            // Builds an evaluated document with ICC data, the finish page, EvalFin status and one
            // measured chart with a 10-step equal RGB layout.
            var config = new PrintConfig { Description = "measured", IccProfileData = WelviMex.Basic.Properties.Resources.WPF_sRGB, WizPage = PrintConfig.enmWizPage.Finish };
            config.AdaptCaliStatus(PrintConfig.enmStatus.EvalFin);
            config.LastMeasurement.IsMeasured = true;
            config.LastMeasurement.Chart = new EdlChart();
            config.LastMeasurement.Chart.CreateEquiRGBLayout(10);
            var info = new NSPrintInfo();
            // The printer settings are archived with NSKeyedArchiver from a fresh NSPrintInfo, so
            // they can be read back when the file opens.
            config.PrinterSettings = NSKeyedArchiver.ArchivedDataWithRootObject(info.Dictionary).ToArray();
            config.PrinterSettings2 = NSKeyedArchiver.ArchivedDataWithRootObject(info.PrintSettings).ToArray();
            config.Save(path);
            var image = Path.Combine(AppContext.BaseDirectory, "AdditionalFiles", "ColympPrintTest.jpg");
            var text = Path.Combine(Docs, "notes.txt");
            File.WriteAllText(text, "notes");

            var form = OpenMainWindow();
            // On the opening page the form refuses a text file, plain text data and an image; only
            // the .pcf file is accepted.
            Assert.Equal(DragEffects.None, Drop(form, text));
            Assert.Equal(DragEffects.None, Drop(form, new DataObject { Text = "notes" }));
            Assert.Equal(DragEffects.None, Drop(form, image));
            Assert.NotEqual(DragEffects.None, Drop(form, path));
            Assert.Equal("measured", form.Vm.Description);
            Assert.True(form.Vm.HasICCData);
            Assert.Equal(1, form.Vm.NoOfMeasurements);

            // Once the export page is shown, a dropped image is accepted and becomes the sample
            // image.
            Step(form, Resources.Pan_eExport);
            Assert.NotEqual(DragEffects.None, Drop(form, image));
            Assert.Equal(image, form.Vm.NameImgSample);

            Step(form, Resources.Pan_eEval);
            // On the evaluate page a dropped image opens the morphing dialog instead; the queued
            // action cancels it. The log line names the dialog and the image file.
            StandIn.Answer((Action<Window>)(w => Click(w, Resources.Btn_MorphCancel)));
            Drop(form, image);
            Assert.Contains(StandIn.Log, l => l.Contains("(FormEtoMorphing)") && l.Contains(Path.GetFileName(image)));
            // No answers the save-changes question when the window closes.
            StandIn.Answer(DialogResult.No);
            form.Close();
        }
    }
}
