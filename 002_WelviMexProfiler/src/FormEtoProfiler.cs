/*
 * Main window of a seven-page wizard that shows one page at a time in panelStep, with clickable
 * step labels on the left and Cancel, Back, Next and Save buttons below. Document state such as
 * file name, description, current wizard page and progress status lives in
 * FormEtoProfilerViewModel. The form turns the model's WizPage into a page of its own, and its
 * Status into the furthest page the user may reach. New, open, MRU entries, drag and drop, and
 * closing all go through CanWeLoadOrInitNewOrQuit, which offers to save unsaved changes first.
 * After a new or loaded document, the page stored in the model is shown.
 */
using System;
using System.Linq;
using Eto.Drawing;
using Eto.Forms;
using WelviMex.Basic;
using WelviMex.Common;
using WelviMex.MultiPlatformUI;

namespace WelviMex.Profiler
{
    /// <summary>
    /// Window that owns the wizard pages, menus and navigation. It forwards every document
    /// operation to the view model.
    /// </summary>
    public class FormEtoProfiler : Form
    {
        /// <summary>
        /// Values are indexes into tabItems and titleItems, and their order is the wizard order:
        /// Next and Back add or subtract one, and reachability is tested with &lt;= against
        /// maxIndex. eCount gives the array length and also means "no page", both for the initial
        /// selectedPage and for an unmapped WizPage.
        /// </summary>
        private enum enmPanels
        {
            ePrinter = 0,
            eFileName = 1,
            ePrint = 2,
            eDry = 3,
            ePhoto = 4,
            eEval = 5,
            eExport = 6,
            eCount = 7
        }

        /// <summary>
        /// These two panels are kept in fields because the drag-and-drop handler calls
        /// DoMeasureAsync and LoadImgSample on them. The other panels are reached only through
        /// tabItems.
        /// </summary>
        private PanelEval        panelEval;
        private PanelExport      panelExport;

        /// <summary>
        /// Starting at eCount makes the first SelectPage call count as a change, and lets it skip
        /// restoring the colour of a previously highlighted label.
        /// </summary>
        private enmPanels    selectedPage = enmPanels.eCount;
        /// <summary>
        /// Set once the check in FormEtoProfiler_Shown has run, so that check is not repeated if
        /// Shown fires again.
        /// </summary>
        private bool         bLicChecked  = false;
        
        private FormEtoProfilerViewModel vm;

        /// <summary>
        /// Each TabItem only pairs a title with its panel. SelectPage puts the panel into
        /// panelStep, and the constructor copies the title into the label at the same index.
        /// </summary>
        private TabItem[]   tabItems  = new TabItem[(int)enmPanels.eCount];
        private Label[]     titleItems = new Label[(int)enmPanels.eCount];
        /// <summary>
        /// Highest page the user may open, recomputed by EnableDisableControls from the model's
        /// Status. Before the first computation it holds the default value ePrinter.
        /// </summary>
        private enmPanels   maxIndex;
        
        /// <summary>
        /// Shared by the open and save-as dialogs.
        /// </summary>
        private FileFilter configFileFilter = new FileFilter(Basic.Properties.Resources.Filter_CalibrationFiles, ".pcf");
        private StackLayout steps = new StackLayout() { ToolTip = Resources.TT_Navigation, Padding = LBEtoCommon.Padding, Spacing = LBEtoCommon.SpacingS.Height };
        private Panel       panelStep = new Panel();
        private Button      btnNext;
        private Button      btnPrev;
        private Button      btnSave;
        private Button      btnCancel;

        private Label       labFileName = new Label() { Wrap = WrapMode.Character };
        private TextArea    txtDescription = new TextArea() { ToolTip = Resources.TT_MainDesc };
        /// <summary>
        /// CommonModifier resolves to the platform's usual command key, so the same shortcut
        /// definitions work on each platform Eto supports.
        /// </summary>
        private Command     cmdFileNew = new Command() { MenuText = Resources.Menu_New, Shortcut = Application.Instance.CommonModifier | Keys.N };
        private Command     cmdFileOpen = new Command() { MenuText = Resources.Menu_Open, Shortcut = Application.Instance.CommonModifier | Keys.O };
        /// <summary>
        /// After construction this menu holds one item per MRU entry, then a separator and the two
        /// clear items. UpdateMRUItems relies on those three fixed items always being last.
        /// </summary>
        private ButtonMenuItem    subMRU = new ButtonMenuItem() { Text = Resources.Menu_OpenMRU };
        private ButtonMenuItem bmiMRUClear = new ButtonMenuItem() { Text = Resources.Menu_ClearMRU };
        private ButtonMenuItem bmiMRUClearOrphaned = new ButtonMenuItem() { Text = Resources.Menu_ClearOrphanedMRU };
        private Command cmdClose = new Command() { MenuText = Resources.Menu_Close, Shortcut = Application.Instance.CommonModifier | Keys.W };
        private Command cmdSave = new Command() { MenuText = Resources.Menu_Save, Shortcut = Application.Instance.CommonModifier | Keys.S };
        private Command cmdSaveAS = new Command() { MenuText = Resources.Menu_SaveAs, Shortcut = Application.Instance.CommonModifier | Keys.Shift | Keys.S };
        private Command cmdICCExport = new Command() { MenuText = Resources.Menu_ICC_Export };
        private Command cmdSettings = new Command() { MenuText = Resources.Menu_Settings };
        private Command cmdDoc = new Command() { MenuText = Resources.Menu_Handbook };
        private Command cmdAbout = new Command() { MenuText = Resources.Menu_About };
        private Command cmdLangSettings = new Command() { MenuText = Resources.Menu_LangSettings };
        private Command cmdQuit = new Command() { MenuText = Resources.Menu_Quit, Shortcut = Application.Instance.CommonModifier | Keys.Q };

        /// <summary>
        /// The order of steps matters. The panels and labels are built first. InitializeComponent
        /// then creates the buttons and menu before their handlers are attached. SelectPage runs
        /// last because it needs the view model, the labels and the buttons.
        /// </summary>
        public FormEtoProfiler()
        {
            #region Picky license only available in the release version

            // An expired beta build shows a message and asks the application to quit.
            if (LiPo.IsBetaTestVersion && LiPo.IsBetaTestExpired)
            {
                MessageBox.Show(Resources.Msg_TestExpired, Resources.Error_colymp, MessageBoxType.Information);
                Application.Instance.Quit();
            }

            #endregion

            {
                #region build separate panels for printing menu pages

                panelEval = new PanelEval(this);
                panelExport = new PanelExport(this);

                tabItems[(int)enmPanels.ePrinter] = new TabItem(Resources.Pan_ePrinter, new PanelPrinter(this));
                tabItems[(int)enmPanels.eFileName] = new TabItem(Resources.Pan_eFileName, new PanelFileName(this));
                tabItems[(int)enmPanels.ePrint] = new TabItem(Resources.Pan_ePrint, new PanelPrint(this));
                tabItems[(int)enmPanels.eDry] = new TabItem(Resources.Pan_eDry, new PanelDry(this));
                tabItems[(int)enmPanels.ePhoto] = new TabItem(Resources.Pan_ePhoto, new PanelPhoto(this));
                tabItems[(int)enmPanels.eEval] = new TabItem(Resources.Pan_eEval, panelEval);
                tabItems[(int)enmPanels.eExport] = new TabItem(Resources.Pan_eExport, panelExport);

                // Each label's Tag holds its page value, which StepItem_MouseDown and
                // EnableDisableControls read back. Label i corresponds to tabItems[i].
                for (int i = 0; i < tabItems.Length; i++)
                {
                    var lab = titleItems[i] = new Label() { Text = tabItems[i].Title, Tag = (enmPanels)i };
                    lab.MouseDown += StepItem_MouseDown;
                    steps.Items.Add(lab);
                }

                #endregion
            }

            vm = new FormEtoProfilerViewModel();
            // Only changes to Status are handled here. The other model properties reach the UI
            // through the bindings set up below.
            vm.PropertyChanged += Vm_PropertyChanged;

            // Must run before the button handlers below are attached, since it creates btnPrev,
            // btnNext, btnSave and btnCancel.
            InitializeComponent();

            #region build mru list from view model

            // These three items are added once and stay at the end of the menu. UpdateMRUItems
            // inserts the file entries in front of them.
            subMRU.Items.AddSeparator();
            subMRU.Items.Add(bmiMRUClearOrphaned);
            subMRU.Items.Add(bmiMRUClear);

            // build initial mru list
            UpdateMRUItems();

            #endregion

            #region connect the command actions with code

            btnCancel.Click += (sender, e) => Application.Instance.Quit();
            // Next and Back move by one page through enum arithmetic. SelectPage ignores results
            // outside the range or beyond maxIndex; for example, Back on ePrinter gives -1 and is
            // dropped.
            btnNext.Click += (sender, e) => SelectPage((enmPanels)selectedPage + 1);
            btnPrev.Click += (sender, e) => SelectPage((enmPanels)selectedPage - 1);
            btnSave.Click += (sender, e) => Save();

            cmdFileNew.Executed += (sender, e) => DoNew();
            // A null name makes DoOpen show the open-file dialog.
            cmdFileOpen.Executed += (sender, e) => DoOpen(null);
            cmdSave.Executed += (sender, e) => Save();
            cmdSaveAS.Executed += (sender, e) => SaveAs();
            cmdQuit.Executed += (sender, e) => Application.Instance.Quit();
            cmdClose.Executed += (sender, e) => Close();
            cmdICCExport.Executed += (sender, e) => ExportIccProfile();

            cmdLangSettings.Executed += CmdLangSettings_Executed;

            cmdAbout.Executed += CmdAbout_Executed;
            cmdDoc.Executed += (sender, e) => Vm.showDoc(null);

            // Both clear actions change the view model's list first and then rebuild the menu from
            // it. The list is written out by SaveMRUList when the form closes.
            bmiMRUClear.Click += (sender, e) =>
            {
                Vm.MruItems.Elements.Clear();
                UpdateMRUItems();
            };

            bmiMRUClearOrphaned.Click += (sender, e) =>
            {
                Vm.MruItems.ClearOrphaned();
                UpdateMRUItems();
            };

            #endregion

            // The window title and the file name label both follow the model's FileName, and the
            // description text area is bound to Description.
            labFileName.TextBinding.Bind(Vm, m => m.FileName);
            this.Bind(c => c.Title, Vm, m => m.FileName);
            txtDescription.TextBinding.Bind(Vm, m => m.Description);


            // The ICC export menu item is enabled only while the model reports HasICCData.
            cmdICCExport.Bind(c => c.Enabled, Vm, m => m.HasICCData);

            // Closing may cancel the close through the unsaved-changes prompt. Closed stores the
            // MRU list, and Shown runs the one-time check.
            Closing += FormEtoProfiler_Closing;
            Closed += FormEtoProfiler_Closed;
            Shown += FormEtoProfiler_Shown;

            //Wir wollen Drag & Drop
            AllowDrop = true;
            DragDrop += FormEtoProfiler_DragDrop;
            DragEnter += FormEtoProfiler_DragEnter;


            #region initial config

            // This works before any Status has been evaluated because maxIndex still holds its
            // default value ePrinter, so the test index <= maxIndex passes.
            SelectPage(enmPanels.ePrinter);
            #endregion
        }

        /// <summary>
        /// The dialog edits a LangData copy. The user settings are written back only if the user
        /// confirms with OK and the dialog reports a change, so Cancel leaves them untouched.
        /// </summary>
        private void CmdLangSettings_Executed(object sender, EventArgs e)
        {
            FormEtoLanguageSelect.LangData lData = new FormEtoLanguageSelect.LangData();
            lData.LanguageUI = LanguageSettings.UserSettLangUI;
            lData.LanguageManual = LanguageSettings.UserSettLangManual;

            var fLang = new FormEtoLanguageSelect(lData);

            if (fLang.ShowModal() == DialogResult.Ok && fLang.IsDataChanged)
            {
                LanguageSettings.UserSettLangUI = lData.LanguageUI;
                LanguageSettings.UserSettLangManual = lData.LanguageManual;
            }
        }

        /// <summary>
        /// Removes items from the front until only the three fixed items remain, then inserts one
        /// item per entry at increasing positions, so the menu follows the order of Elements. With
        /// entries a and b the menu becomes a, b, separator, clear orphaned, clear. Each item's Tag
        /// carries the full path for MruMenuItem_Click.
        /// </summary>
        private void UpdateMRUItems()
        {
            // first remove all MRU items
            while (subMRU.Items.Count > 3)
            {
                subMRU.Items.RemoveAt(0);
            }

            int index = 0;
            // Now add all
            foreach (var item in vm.MruItems.Elements)
            {
                var menuItem = new ButtonMenuItem() { Text = item.FullPathName, Tag = item.FullPathName };
                menuItem.Click += MruMenuItem_Click;
                subMRU.Items.Insert(index++, menuItem);
            }
        }

        public static string FileNameOfDragEvent(DragEventArgs e)
        {
            // Only the first dropped URI is looked at; a drop of several files acts on the first
            // one only, and a drop without URIs, such as plain text, gives no file name.
            var fileUrl = e.Data.Uris?.FirstOrDefault() is Uri uri ? new Foundation.NSUrl(uri.OriginalString) : null;
            // A URI that is not a file URL gives null. Callers pass the result straight to
            // IsPcfFile and IsImageFile.
            if (fileUrl == null || !fileUrl.IsFileUrl) return null;
            return fileUrl.Path;
        }

        private void FormEtoProfiler_DragEnter(object sender, DragEventArgs e)
        {
            var fileName = FileNameOfDragEvent(e);
            // A pcf file may be dropped on any page, but an image only on the evaluation or export
            // page, the pages that can use it. Without an effect set the drop is refused, as it is
            // for content that is not a file.
            if (CommonMethods.IsPcfFile(fileName) || (CommonMethods.IsImageFile(fileName, CommonMethods.ImageFileType.ImageInclRaw) && (selectedPage == enmPanels.eEval || selectedPage == enmPanels.eExport)))
                e.Effects = DragEffects.Link | DragEffects.Copy | DragEffects.Move;
        }

        /// <summary>
        /// The method is async void, so the try block is the only place where a failure from
        /// DoMeasureAsync or Load is reported. A pcf file is loaded only if
        /// CanWeLoadOrInitNewOrQuit allows it, meaning the user did not cancel and any requested
        /// save succeeded.
        /// </summary>
        private async void FormEtoProfiler_DragDrop(object sender, DragEventArgs e)
        {
            try
            {
                var fileName = FileNameOfDragEvent(e);

                if (CommonMethods.IsPcfFile(fileName) && CanWeLoadOrInitNewOrQuit())
                {
                    Vm.Load(fileName);
                    // Like DoOpen, this restores the page stored in the loaded file.
                    SelectPage(SelectedPageModel);
                }

                if (CommonMethods.IsImageFile(fileName, CommonMethods.ImageFileType.ImageInclRaw))
                {
                    // An image dropped while another page is shown does nothing. DragEnter already
                    // refuses such drops.
                    if (selectedPage == enmPanels.eEval)
                        await panelEval.DoMeasureAsync(fileName);
                    else if (selectedPage == enmPanels.eExport)
                        panelExport.LoadImgSample(fileName);
                }
            }
            catch (Exception ex)
            {
                ex.ExceptionMessageBox();
            }
        }

        private void CmdAbout_Executed(object sender, EventArgs e)
        {
            new FormEtoAbout(vm.LiPo).ShowModal();
        }

        /// <summary>
        /// The Tag holds the path set in UpdateMRUItems. If that file no longer exists, the click
        /// does nothing and the entry stays in the menu.
        /// </summary>
        private void MruMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                string fileName = (sender as ButtonMenuItem)?.Tag as string;
                if (System.IO.File.Exists(fileName))
                {
                    DoOpen(fileName);
                }
            }
            catch (Exception ex)
            {
                ex.ExceptionMessageBox();
            }
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Vm.Status))
                EnableDisableControls(vm.Status);
        }

        /// <summary>
        /// The Tag was set to the label's page in the constructor. A click on a page beyond
        /// maxIndex is ignored by SelectPage.
        /// </summary>
        private void StepItem_MouseDown(object sender, MouseEventArgs e)
        {
            if (sender is Eto.Forms.Label objSender)
            {
                enmPanels newIndex = (enmPanels)objSender.Tag;
                SelectPage(newIndex);
            }
        }

        /// <summary>
        /// Translates between the form's page and the model's WizPage. The setter tells the model
        /// which page is visible. DoNew, DoOpen and the pcf drop read the getter after New or Load
        /// to show the page the model holds. Setting eCount leaves WizPage unchanged.
        /// </summary>
        private enmPanels SelectedPageModel
        {
            set
            {
                switch (value)
                {
                    case enmPanels.ePrinter: Vm.WizPage = PrintConfig.enmWizPage.Printer; break;
                    case enmPanels.eFileName: Vm.WizPage = PrintConfig.enmWizPage.NameSel; break;
                    case enmPanels.ePrint:    Vm.WizPage = PrintConfig.enmWizPage.Print; break;
                    case enmPanels.eDry:      Vm.WizPage = PrintConfig.enmWizPage.PrintDry; break;
                    case enmPanels.ePhoto:    Vm.WizPage = PrintConfig.enmWizPage.Photo; break;
                    case enmPanels.eEval:     Vm.WizPage = PrintConfig.enmWizPage.Eval; break;
                    case enmPanels.eExport:   Vm.WizPage = PrintConfig.enmWizPage.Finish; break;
                }
            }

            get
            {
                // PrinterSett has no panel of its own and is shown on the printer page. Any
                // other unmapped value gives eCount, which SelectPage rejects, so the visible page
                // stays as it is.
                switch (Vm.WizPage)
                {
                    case PrintConfig.enmWizPage.Printer: return enmPanels.ePrinter;
                    case PrintConfig.enmWizPage.PrinterSett: return enmPanels.ePrinter;
                    case PrintConfig.enmWizPage.NameSel: return enmPanels.eFileName;
                    case PrintConfig.enmWizPage.Print: return enmPanels.ePrint;
                    case PrintConfig.enmWizPage.PrintDry: return enmPanels.eDry;
                    case PrintConfig.enmWizPage.Photo: return enmPanels.ePhoto;
                    case PrintConfig.enmWizPage.Eval: return enmPanels.eEval;
                    case PrintConfig.enmWizPage.Finish: return enmPanels.eExport;
                    default: return enmPanels.eCount;
                }
            }

        }

        /// <summary>
        /// The change happens only when the page differs from the current one and is reachable. The
        /// old label loses its highlight, the new one gains it, the panel is swapped in, and the
        /// model is told. The controls are refreshed even when nothing changed. For example, with
        /// Status PrintFin maxIndex is eDry, so SelectPage(ePhoto) keeps the current page.
        /// </summary>
        private void SelectPage(enmPanels index)
        {
            if (index < 0 || index >= enmPanels.eCount)
                return;

            if (index != selectedPage && index <= maxIndex)
            {
                //Rückfärben der Tab-Aktivrahmen
                if (selectedPage != enmPanels.eCount)
                    titleItems[(int)selectedPage].BackgroundColor = Eto.Drawing.SystemColors.WindowBackground;

                titleItems[(int)index].BackgroundColor = Eto.Drawing.SystemColors.Highlight;

                panelStep.Content = (Control)tabItems[(int)index].Panel;

                selectedPage = index;
                SelectedPageModel = index; // set WizPage to show in viewmodel
            }

            EnableDisableControls(Vm.Status);
        }

        private void EnableDisableControls(PrintConfig.enmStatus status)
        {
            // Each status opens the wizard up to the step after the one still missing. For example
            // PrintFin allows pages up to eDry, so the user can reach the print page and
            // the page right after it. Unknown statuses fall back to the printer page only.
            switch (status)
            {
                case PrintConfig.enmStatus.Start                       : maxIndex = enmPanels.ePrinter;  break;
                case PrintConfig.enmStatus.PrinterFin                  : maxIndex = enmPanels.eFileName;  break;
                case PrintConfig.enmStatus.PrinterSettFin              : maxIndex = enmPanels.eFileName;  break;
                case PrintConfig.enmStatus.NameSelFin                  : maxIndex = enmPanels.ePrint;    break;
                case PrintConfig.enmStatus.PrintFin                    : maxIndex = enmPanels.eDry;      break;
                case PrintConfig.enmStatus.PrintDryFin                 : maxIndex = enmPanels.ePhoto;    break;
                case PrintConfig.enmStatus.PhotoFin                    : maxIndex = enmPanels.eEval;     break;
                case PrintConfig.enmStatus.EvalFin                     : maxIndex = enmPanels.eExport;   break;
                case PrintConfig.enmStatus.CalFin                      : maxIndex = enmPanels.eExport;   break;
                default                                                : maxIndex = enmPanels.ePrinter;  break;
            }

            // Labels beyond maxIndex are greyed out. Their click handler stays attached, but
            // SelectPage refuses those pages.
            foreach (Label item in titleItems)
            {
                item.TextColor = (enmPanels)item.Tag <= maxIndex ?
                                    Eto.Drawing.SystemColors.ControlText : Eto.Drawing.SystemColors.DisabledText;
            }

            // Next is enabled only below the furthest reachable page, and Back everywhere except
            // on the first page.
            btnNext.Enabled = selectedPage < maxIndex;
            btnPrev.Enabled = selectedPage > 0;

            // Focuses Next when exactly one more page is reachable. For example, with maxIndex
            // eDry this happens while ePrint is shown. With maxIndex ePrinter the comparison value
            // is -1 and never matches.
            if (selectedPage == maxIndex - 1)
                btnNext.Focus();
        }

        #region file menu

        /// <summary>
        /// Starts a new document only after the unsaved-changes check passes, then shows the page
        /// the fresh model points to. Errors are shown in a message box.
        /// </summary>
        private void DoNew()
        {
            try
            {
                if (CanWeLoadOrInitNewOrQuit())
                {
                    Vm.New();
                    SelectPage(SelectedPageModel);
                }
            }
            catch (Exception ex)
            {
                ex.ExceptionMessageBox();
            }
        }


        /// <summary>
        /// Returns true only when a file was loaded. It returns false if the user cancels the save
        /// prompt or the file dialog, or if an exception occurs, which is then shown in a message
        /// box.
        /// </summary>
        private bool DoOpen(string fileName)
        {
            try
            {
                if (CanWeLoadOrInitNewOrQuit())
                {
                    if (fileName == null)
                    {
                        // open file select
                        var dlg = new OpenFileDialog();
                        dlg.Filters.Add(configFileFilter);
                        if (dlg.ShowDialog(this.Parent) == DialogResult.Ok && dlg.FileName.Length > 0)
                        {
                            fileName = dlg.FileName;
                        }
                    }

                    if (fileName != null)
                    {
                        Vm.Load(fileName);
                        SelectPage(SelectedPageModel);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ExceptionMessageBox();
            }
            return false;
        }

        #region File-CanWeLoadOrInitNewOrQuit

        /// <summary>
        /// Returns whether a pending new, open, drop or close may go ahead. With no changes, or
        /// when the user answers No, the answer is true and the changes are dropped. Cancel gives
        /// false. Yes gives the result of Save, so a cancelled or failed save stops the action.
        /// </summary>
        private bool CanWeLoadOrInitNewOrQuit()
        {
            if (Vm.HasChangedSinceNewOrLoad)
            {
                // fragen ob wir speichern wollen
                var dlgResult = MessageBox.Show(Basic.Properties.Resources.Ask_NeedToSaveChanges,
                                                Basic.Properties.Resources.Warning_SettingsChanged,
                                                MessageBoxButtons.YesNoCancel, MessageBoxType.Information);
                if (dlgResult == DialogResult.Yes)
                {
                    return Save(); // ungespeichert neu lade --> false
                }
                else if (dlgResult == DialogResult.Cancel)
                {
                    return false; // nichts tun
                }
            }
            return true;
        }

        #endregion

        #region File-SaveAs and Save

        /// <summary>
        /// The directory is set only when the path has a directory part. For a bare name or an
        /// empty path the dialog keeps its default folder, while the file name is always set from
        /// the last path segment.
        /// </summary>
        public static void SetFileNameAndDirInFileDialog(FileDialog dlg, string fileNameFullPath)
        {
            string directory = System.IO.Path.GetDirectoryName(fileNameFullPath);
            if (!string.IsNullOrWhiteSpace(directory))
                dlg.Directory = new Uri(directory);
            dlg.FileName = System.IO.Path.GetFileName(fileNameFullPath);
        }

        /// <summary>
        /// Prefills the dialog from the current file name and returns Vm.Save's result. It returns
        /// false if the dialog is cancelled or an exception occurs.
        /// </summary>
        private bool SaveAs()
        {
            try
            {
                var dlg = new SaveFileDialog();
                dlg.Filters.Add(configFileFilter);

                SetFileNameAndDirInFileDialog(dlg, Vm.FileName);

                if (dlg.ShowDialog(this.Parent) == DialogResult.Ok && dlg.FileName.Length > 0)
                {
                    return Vm.Save(dlg.FileName);
                }
                return false;
            }
            catch (Exception ex)
            {
                ex.ExceptionMessageBox();
            }
            return false;
        }

        /// <summary>
        /// A document that already has a name is saved in place; otherwise the user is asked for a
        /// name. CanWeLoadOrInitNewOrQuit uses the bool result.
        /// </summary>
        private bool Save()
        {
            try
            {
                if (Vm.HasName)
                {
                    return Vm.Save(Vm.FileName);
                }
                else
                {
                    return SaveAs();
                }
            }
            catch (Exception ex)
            {
                ex.ExceptionMessageBox();
            }
            return false;
        }

        #endregion
        #endregion

        #region form closing and related actions

        /// <summary>
        /// Keeps the window open when the user cancels the prompt or the requested save does not
        /// succeed.
        /// </summary>
        private void FormEtoProfiler_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!CanWeLoadOrInitNewOrQuit())
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Writes the MRU list, including any clears made from the menu.
        /// </summary>
        private void FormEtoProfiler_Closed(object sender, EventArgs e)
        {
            Vm.SaveMRUList();
        }

        /// <summary>
        /// Dialog wurde geöffnet. Benutzungsbeschränkungs-Einstellungen prüfen und anpassen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormEtoProfiler_Shown(object sender, EventArgs e)
        {
            // Runs once per form and not in beta builds. When Vm.LiPo.IsDV is set after Init2,
            // FormEtoDemoVersion is shown modally. A quitApplication result ends the application,
            // and goDv continues.
            if (!bLicChecked && !Common.LiPo.IsBetaTestVersion)
            {
                Vm.LiPo.Init2();
                bLicChecked = true;
                if (Vm.LiPo.IsDV)
                {
                    var frm2 = new FormEtoDemoVersion(Vm.LiPo);
                    frm2.ShowModal(this);
                    switch (frm2.dialogResult)
                    {
                        case FormEtoDemoVersion.enmDialogResult.quitApplication:

                            Application.Instance.Quit();
                            break;

                        case FormEtoDemoVersion.enmDialogResult.goDv:
                            break;
                    }
                }
            }
        }

        #endregion

        #region icc profile export

        /// <summary>
        /// ICC-Profil erzeugen und abspeichern
        /// </summary>
        public void ExportIccProfile()
        {
            // When Vm.LiPo.IsDV is set outside a beta build, only a message is shown. Otherwise
            // the save dialog starts at the last ICC file's folder and name. If there is none, it
            // starts in the IccSubDirMac folder under Documents, created if needed, named after
            // the current file without its extension.
            if (Vm.LiPo.IsDV && !LiPo.IsBetaTestVersion)
            {
                MessageBox.Show(Resources.Lab_DemoVersion, MessageBoxType.Information);
            }
            else
            {
                try
                {
                    var dlg = new SaveFileDialog();
                    dlg.Filters.Add(WelviMex.Common.GlobalCnsts.IccFilter);
                    // get the last icc directory or create a new one
                    if (!string.IsNullOrEmpty(Vm.IccFileName))
                    {
                        dlg.Directory = new Uri(System.IO.Path.GetDirectoryName(Vm.IccFileName));
                        dlg.FileName = System.IO.Path.GetFileName(Vm.IccFileName);
                    }
                    else
                    {
                        string dirPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                                                                Common.GlobalCnsts.IccSubDirMac);
                        HeMe.EnsureDirectory(dirPath);
                        dlg.Directory = new Uri(dirPath);
                        dlg.FileName = System.IO.Path.GetFileNameWithoutExtension(Vm.FileName);
                    }
                    if (dlg.ShowDialog(this.Parent) == DialogResult.Ok && dlg.FileName.Length > 0)
                    {
                        Vm.ExportICCFile(dlg.FileName);
                    }
                }
                catch (Exception exx)
                {
                    exx.ExceptionMessageBox();
                }
            }
        }

        #endregion

        public FormEtoProfilerViewModel Vm
        {
            get { return vm; }

            private set { vm = value; }
        }

        /// <summary>
        /// Builds the layout. The top row holds the step labels beside a column with panelStep, the
        /// description heading with the file name, and the description box. The bottom row has an
        /// image, an expanding spacer that pushes the buttons to the right, and then the buttons.
        /// It also builds the menu bar and sets the localized File and Help texts after the bar
        /// exists. The language settings command goes into the application menu items.
        /// </summary>
        private void InitializeComponent()
        {
            Resizable = true;
            Width = 760;
            Height = 680;

            var mainContent = new TableLayout()
            {
                Spacing = LBEtoCommon.Spacing,  //inner margins, es gibt noch extern vom Panel gesehen
                Rows =
                {
                    new TableRow(this.panelStep),
                    new TableLayout() //desc with headline
                    {
                        Rows = {new TableRow(new Label() { Text = Resources.Lab_MainDesc },
                                             this.labFileName)}
                    },
                    this.txtDescription
                }
            };

            this.btnPrev = new Button() { Text = Resources.Btn_MainBack, ToolTip = Resources.TT_Navigation };
            this.btnNext = new Button() { Text = Resources.Btn_MainNext, ToolTip = Resources.TT_Navigation };
            this.btnSave = new Button() { Text = Resources.Btn_MainSave };
            this.btnCancel = new Button() { Text = Resources.Btn_MainCancel };

            this.Content = new TableLayout()
            {
                Padding = LBEtoCommon.Padding,
                Spacing = LBEtoCommon.Spacing,  //inner margins, es gibt noch extern vom Panel gesehen
                //------------------------------
                Rows =
                        {
                            //first row with steps and main content
                            new TableRow()
                            {
                                ScaleHeight = true,
                                Cells =
                                {
                                    new TableLayout()
                                    {
                                        Spacing = LBEtoCommon.Spacing, //inner margins, es gibt noch extern vom Panel gesehen
                                        Rows = {new TableRow (this.steps, mainContent)}
                                    }
                                }
                            },
                            //second row with the image and the buttons at the right side
                            new StackLayout()
                            {
                                Orientation = Orientation.Horizontal,
                                VerticalContentAlignment = VerticalAlignment.Center,
                                //------------------------------
                                Spacing = LBEtoCommon.Spacing.Width,  //inner margins, es gibt noch extern vom Panel gesehen
                                //------------------------------
                                Items =
                                {
                                    new Bitmap(Basic.Properties.Resources.colymp_srgb_175),
                                    new StackLayoutItem {Control = null, Expand = true},
                                    this.btnCancel,
                                    this.btnPrev,
                                    this.btnNext,
                                    this.btnSave
                                },
                            }
                        },
            };

            //-----------
            // Main Menu
            //----------
            cmdSave.Executed += //richtige reihenfolge notwendig damit disable des toolbar command auch greift
                                // nur als command... ist element im toolbar dann funzt dsa disable NICHT
            (sender, e) =>
            {
            };
            cmdSave.Enabled = true;

            ButtonMenuItem bmiFileRoot = new ButtonMenuItem()
            {
                Text = "&File", //just a pseudotext, replaced below
                Items =
                {
                    this.cmdFileNew,
                    this.cmdFileOpen,
                    this.subMRU,
                    this.cmdClose,
                    this.cmdSave,
                    this.cmdSaveAS,
                    this.cmdICCExport,
                }
            };

            this.Menu = new MenuBar
            {
                Items =
                {
                    // category menus here
                    bmiFileRoot
                },

                HelpItems =
                {
                    cmdDoc,
                    this.cmdAbout,
                },
                QuitItem = this.cmdQuit,
                AboutItem = this.cmdAbout,
            };

            #region Textvorgaben nur für den Setup-Code

            bmiFileRoot.Text = Resources.Menu_File;
            this.Menu.HelpMenu.Text = Resources.Menu_Help;
            this.Menu.ApplicationItems.Add(this.cmdLangSettings);

            #endregion



        }
    }
}
