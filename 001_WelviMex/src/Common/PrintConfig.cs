/*
 * Holds one printer-calibration document: wizard progress, a list of chart measurements, opaque
 * printer-settings blobs, the last generated ICC profile bytes and the choice of input color space
 * for printing. The wizard moves CaliStatus only forward through AdaptCaliStatus, and MaxWizPage
 * maps that status to the furthest page that may be opened. A measurement round runs
 * PrepareMeasurement, then DoMeasureAndGenICC. That method measures the last chart on a worker
 * thread, merges all same-size measurements into a ColorCalibration, builds ICC bytes and appends
 * a log line to Description. The shown methods keep at least one entry in the measurement list,
 * and the ICC bytes can be exported to or imported from a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using WelviMex.Basic;
using WelviMex.Basic.Icc;
using WelviMex.ProfilerBasic;

namespace WelviMex.Common
{
    /// <summary>
    /// Marked serializable for formatter-based persistence; fields that an older stream lacks keep
    /// the values SetDefaults assigns before loading.
    /// </summary>
    [Serializable]
    public class PrintConfig : EdlMRUDoc
    {
        /// <summary>
        /// Pages in wizard order, spaced by 100 so that page values line up with enmStatus values
        /// plus 100, as used by MaxWizPage.
        /// </summary>
        public enum enmWizPage
        {
            Printer = 100,
            PrinterSett = 200,
            NameSel = 300,
            Print = 400,
            PrintDry = 500,
            Photo = 600,
            Eval = 700,
            Finish = 800
        }
        /// <summary>
        /// Each value marks the matching wizard step as done; the numeric order lets
        /// AdaptCaliStatus compare statuses with &gt;.
        /// </summary>
        public enum enmStatus
        {
            Start = 0,
            PrinterFin = 100,
            PrinterSettFin = 200,
            NameSelFin = 300,
            PrintFin = 400,
            PrintDryFin = 500,
            PhotoFin = 600,
            EvalFin = 700,
            CalFin = 800
        }

        /// <summary>
        /// Selects which color space describes images sent to the printer;
        /// IccGetInputColorspaceForPrinting maps each value to a profile.
        /// </summary>
        public enum enmInputICCMode
        {
            eMEASURE, // measured with Printer and colymp
            eSRGB,
            eSPECIAL
        }

        /// <summary>
        /// Values match the rendering-intent numbers of the ICC specification, 0 perceptual through
        /// 3 absolute colorimetric.
        /// </summary>
        public enum enmRendIntent
        {
            eINTENT_PERCEPTUAL = 0,
            eINTENT_RELATIVE_COLORIMETRIC = 1,
            eINTENT_SATURATION = 2,
            eINTENT_ABSOLUTE_COLORIMETRIC = 3
        }

        /// <summary>
        /// Adds one empty measurement first so LastMeasurement always has an entry, then sets sRGB
        /// defaults. SetDefaults repeats these values because formatter deserialization does not
        /// call this constructor.
        /// </summary>
        public PrintConfig()
        {
            allMeasurements.Add(new ChartMeasurement());

            colorProfile = new ColorProfileLB(ColorProfileLB.eColorSpace.sRGB);
            iccFileNameInCache = "";
            iccInputModeForPrinting = enmInputICCMode.eSRGB;
            iccInputProfileCustom = new ColorProfileLB(ColorProfileLB.eColorSpace.sRGB);
            useCalibrationOnPrinting = true;

        }

        /// <summary>
        /// Left at its default value 0, which is perceptual, until set.
        /// </summary>
        private enmRendIntent rendIntent;
        public enmRendIntent RendIntent
        {
            [DebuggerStepThrough]
            get { return rendIntent; }
            [DebuggerStepThrough]
            set { rendIntent = value; }
        }

        /// <summary>
        /// Set freely; nothing in this class limits it to MaxWizPage.
        /// </summary>
        private enmWizPage wizPage = enmWizPage.Printer;
        public enmWizPage WizPage
        {
            [DebuggerStepThrough]
            get { return wizPage; }
            [DebuggerStepThrough]
            set { wizPage = value; }
        }

        #region Calibration Chart

        /// <summary>
        /// Every chart measurement of the document in order; the last entry is the one being
        /// measured, and earlier ones are combined in GetColorCalibFromAllMeasurements.
        /// </summary>
        private List<ChartMeasurement> allMeasurements = new List<ChartMeasurement>();

        /// <summary>
        /// Localized warning text read from resources; static because it does not depend on any
        /// document.
        /// </summary>
        public static string SWarnPrinterOfPCNotFound
        {
            get { return WelviMex.Basic.Properties.Resources.Calib_PrinterMissing; }
        }

        private enmStatus caliStatus;
        public enmStatus CaliStatus
        {
            [DebuggerStepThrough]
            get { return caliStatus; }
            // Private so outside code must use AdaptCaliStatus, which only moves forward; the
            // delete methods in this class reset it directly.
            private set { this.changeProperty(ref caliStatus, value); }
        }

        /// <summary>
        /// Raises the status only when newStatus is later than the current one and reports whether
        /// it changed. For example, at PhotoFin, passing PrintFin returns false and keeps PhotoFin,
        /// while passing EvalFin advances the status.
        /// </summary>
        public bool AdaptCaliStatus(enmStatus newStatus)
        {
            if (newStatus > CaliStatus)
            {
                CaliStatus = newStatus;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Furthest page allowed for the current status: each finished step unlocks the next page,
        /// and both EvalFin and CalFin unlock Finish. For example, PrintFin (400) gives PrintDry
        /// (500).
        /// </summary>
        public enmWizPage MaxWizPage
        {
            get
            {
                // Printer is the fallback for any status value the switch does not list.
                enmWizPage wizPage = enmWizPage.Printer;
                switch (CaliStatus)
                {
                    case enmStatus.Start:
                        wizPage = enmWizPage.Printer;
                        break;
                    case enmStatus.PrinterFin:
                        wizPage = enmWizPage.PrinterSett;
                        break;
                    case enmStatus.PrinterSettFin:
                        wizPage = enmWizPage.NameSel;
                        break;
                    case enmStatus.NameSelFin:
                        wizPage = enmWizPage.Print;
                        break;
                    case enmStatus.PrintFin:
                        wizPage = enmWizPage.PrintDry;
                        break;
                    case enmStatus.PrintDryFin:
                        wizPage = enmWizPage.Photo;
                        break;
                    case enmStatus.PhotoFin:
                        wizPage = enmWizPage.Eval;
                        break;
                    case enmStatus.EvalFin:
                        wizPage = enmWizPage.Finish;
                        break;
                    case enmStatus.CalFin:
                        wizPage = enmWizPage.Finish;
                        break;
                }
                return wizPage;
            }
        }

        /// <summary>
        /// the entire printer settings including paper name
        /// </summary>
        private byte[] printerSettings;
        /// <summary>
        /// Raw bytes kept opaque; this class neither reads nor checks them.
        /// </summary>
        public byte[] PrinterSettings
        {
            get { return printerSettings; }
            [DebuggerStepThrough]
            set { printerSettings = value; }
        }

        /// <summary>
        /// A second settings blob, stored the same way and also not interpreted here.
        /// </summary>
        private byte[] printerSettings2;
        public byte[] PrinterSettings2
        {
            get { return printerSettings2; }
            [DebuggerStepThrough]
            set { printerSettings2 = value; }
        }

        /// <summary>
        /// Builds a ColorCalibration sized by the last chart's NPerDim and feeds every measurement
        /// on a chart of that same size into it, in list order; charts of another size are skipped.
        /// For example, charts of 9, 11 and 11 per dimension, with 11 last, use only the two 11
        /// charts.
        /// </summary>
        public ColorCalibration GetColorCalibFromAllMeasurements()
        {
            int nPerDim = LastMeasurement.Chart.NPerDim;
            ColorCalibration cali = new ColorCalibration(3, nPerDim);
            foreach (ChartMeasurement meas in AllMeasurements)
            {
                if (meas.Chart.NPerDim == nPerDim) //can only be processed with the same size
                {
                    cali.ExtractFromChart(meas.Chart);
                }
            }
            return cali;
        }

        //the point of allMeasurements is, the property shoudn't be written from the outside
        // and not even this dialog should have a 'new' ChartMeasurement but write to the one last in the list (add even though it's just one!)
        private List<ChartMeasurement> AllMeasurements
        {
            [DebuggerStepThrough]
            get { return allMeasurements; }
        }

        /// <summary>
        /// Keeps only the last measurement object and marks it unmeasured, so
        /// NoOfEffectiveMeasurements becomes 0. It then sets the status back to PhotoFin, making
        /// Eval the furthest page again.
        /// </summary>
        public void DeleteAllMeasurements()
        {
            // Captured before Clear because LastMeasurement reads from the list being cleared;
            // adding it back keeps the list non-empty.
            var last = LastMeasurement;
            AllMeasurements.Clear();
            AllMeasurements.Add(last);
            LastMeasurement.IsMeasured = false;
            // Raised by hand because NoOfEffectiveMeasurements is computed and has no setter that
            // could notify.
            OnPropertyChanged("NoOfEffectiveMeasurements");
            CaliStatus = enmStatus.PhotoFin;
        }

        /// <summary>
        /// Appends a deep copy of the last measurement, so the new entry starts from the previous
        /// one's data while that result stays untouched, then marks the copy unmeasured.
        /// </summary>
        public void CloneLastMeasurement()
        {

            allMeasurements.Add(WelviMex.Basic.HeMe.DeepObjectCopy(allMeasurements.Last()) as ChartMeasurement);
            LastMeasurement.IsMeasured = false;
        }

        /// <summary>
        /// Removes the last entry only when it holds no result and another entry remains; otherwise
        /// it just clears the entry's measured flag. For example, [measured A, unmeasured B] drops
        /// B, then marks A unmeasured, leaving 0 effective measurements and status PhotoFin.
        /// </summary>
        public void DeleteLastMeasurement()
        {
            if ((!LastMeasurement.IsMeasured) && (AllMeasurements.Count > 1))
            {
                AllMeasurements.RemoveAt(AllMeasurements.Count - 1);
            }
            LastMeasurement.IsMeasured = false;
            OnPropertyChanged("NoOfEffectiveMeasurements");
            if (NoOfEffectiveMeasurements == 0)
            {
                CaliStatus = enmStatus.PhotoFin;
            }
        }

        /// <summary>
        /// Relies on the list holding at least one entry; Enumerable.Last throws
        /// InvalidOperationException on an empty list.
        /// </summary>
        public ChartMeasurement LastMeasurement
        {
            get { return allMeasurements.Last(); }
        }

        public DateTime TimeOfLastPrint
        {
            get { return LastMeasurement.TimeOfLastPrint; }
        }

        /// <summary>
        /// Counts all entries but leaves out the last one while it is still unmeasured; for
        /// example, three entries with the last pending give 2.
        /// </summary>
        public int NoOfEffectiveMeasurements
        {
            get { return (LastMeasurement.IsMeasured) ? allMeasurements.Count() : allMeasurements.Count() - 1; }
        }

        /// <summary>
        /// Stores the print time on the current measurement, appends the comment with date and time
        /// to Description, and advances the status to at least PrintFin.
        /// </summary>
        public void SetTimeOfPrintChart(DateTime time, string sComment)
        {
            LastMeasurement.TimeOfLastPrint = time;
            Description += Environment.NewLine + sComment + " " + time.ToLongDateString() + " " + time.ToLongTimeString();
            AdaptCaliStatus(enmStatus.PrintFin);
        }

        #endregion Calibration Chart

        #region ICC Management

        /// <summary>Byte array containing the last result of an ICC profile optimization</summary>
        private byte[] iccProfileData = new byte[0];
        /// <summary>
        /// Starts as an empty array rather than null, and changes go through changeProperty.
        /// </summary>
        public byte[] IccProfileData
        {
            [DebuggerStepThrough]
            get { return iccProfileData; }
            [DebuggerStepThrough]
            set { this.changeProperty(ref iccProfileData, value); }
        }

        /// <summary>
        /// Parses the stored ICC bytes, adds a description tag holding the target file name without
        /// extension (MyPaper.icc gives MyPaper), regenerates the bytes and writes them, replacing
        /// any existing file. FileNameICCImpex is updated only after the write succeeds.
        /// </summary>
        public void ExportICCFile(string fileName)
        {
            IccProfile myProfile = new IccProfile();
            myProfile.ReadProfile(new MemoryStream(iccProfileData));
            IccTagDesc desc = new IccTagDesc(IccFormat.icTagSignature.icSigProfileDescriptionTag);
            desc.Text = Path.GetFileNameWithoutExtension(fileName);
            myProfile.AddTag(desc);
            byte[] newProfileData = myProfile.GenProfileBytes();

            // The finally block disposes the stream when the write throws; on success it runs
            // after Close as well.
            FileStream file = null;
            try
            {
                file = new FileStream(fileName, FileMode.Create);
                file.Write(newProfileData, 0, newProfileData.Length);
                file.Close();
                FileNameICCImpex = fileName;
            }
            finally
            {
                if (file != null)
                {
                    file.Dispose();
                }
            }
        }

        /// <summary>
        /// Throws an exception if Profile does not contain ICC data!
        /// </summary>
        /// <returns>Filename</returns>
        public string GetICCFile()
        {
            // Returns null only for a null array; an empty array is passed on to the export.
            if (iccProfileData == null)
                return null;
            // GetTempFileName creates an empty temp file, which ExportICCFile overwrites;
            // FileNameICCImpex then points at this temp path.
            string fileName = Path.GetTempFileName();
            ExportICCFile(fileName);
            return fileName;

        }

        /// <summary>
        /// Stores the file bytes without parsing them, assigning the field directly rather than
        /// through the IccProfileData setter, and records the source path.
        /// </summary>
        public void ImportICCFile(string fileName)
        {
            iccProfileData = File.ReadAllBytes(fileName); // we don't know what kind of profile this is, but we must store it anyway
            FileNameICCImpex = fileName;
        }

        /// <summary>
        /// Path of the last ICC export or import; null until one of them runs.
        /// </summary>
        string fileNameICCImpex = null;
        public string FileNameICCImpex
        {
            [DebuggerStepThrough]
            get { return fileNameICCImpex; }
            [DebuggerStepThrough]
            set { this.changeProperty(ref fileNameICCImpex, value); }
        }

        /// <summary>
        /// Set by DoMeasureAndGenICC when a new profile has been generated.
        /// </summary>
        private DateTime timeOfIccCalc;
        public DateTime TimeOfIccCalc
        {
            [DebuggerStepThrough]
            get { return timeOfIccCalc; }
            [DebuggerStepThrough]
            set { timeOfIccCalc = value; }
        }

        /// <summary>
        /// Cleared by DoMeasureAndGenICC after a new profile is built; not read anywhere in this
        /// class.
        /// </summary>
        bool ignoreICC;
        public bool IgnoreICC
        {
            [DebuggerStepThrough]
            get { return ignoreICC; }
            [DebuggerStepThrough]
            set { ignoreICC = value; }
        }
        #endregion ICC Management

        #region Paper Format (so far paper cut manually with ruler, no cutting tools)
        //edlPrinterPaperInfo IS DOC SPECIFIC,  'settings' ARE FOR ALL DOCS                                   
        [Serializable()]
        public class EdlPaperInfo
        {
            string edlPrinterPaperName = "";
            public string EdlPrinterPaperName
            {
                [DebuggerStepThrough]
                get { return edlPrinterPaperName; }
            }

            string targetPrinterPaperName = "";
            public string TargetPrinterPaperName
            {
                [DebuggerStepThrough]
                get { return targetPrinterPaperName; }
            }

            structSize paper;
            public structSize Paper
            {
                [DebuggerStepThrough]
                get { return this.paper; }
            }

            structRect margin;
            public structRect Margin
            {
                [DebuggerStepThrough]
                get { return this.margin; }
            }
            /// <summary>
            /// Compares the vertical and horizontal extents of Margin, not Paper; equal extents
            /// give false.
            /// </summary>
            public bool HigherThanWide
            {
                [DebuggerStepThrough]
                get { return (Math.Abs(Margin.bottom - Margin.top) > Math.Abs(Margin.right - Margin.left)); }
            }

            /// <summary>
            /// Runs before stored fields are filled, so a stream without the dpi field leaves dpi
            /// at -1, -1 instead of the 600 initializer, which formatter deserialization skips.
            /// </summary>
            [OnDeserializing]
            private void SetDefaults(StreamingContext sc)
            {
                dpi = new structSize(-1, -1);
            }

            /// <summary>
            /// OptionalField lets streams written without dpi load without error.
            /// </summary>
            [OptionalField(VersionAdded = 2)]
            structSize dpi = new structSize(600, 600);  // for laser printers
            public structSize Dpi
            {
                [DebuggerStepThrough]
                get { return this.dpi; }
                [DebuggerStepThrough]
                set { this.dpi = value; }
            }

            /// <summary>
            /// The only way to change the read-only names, size and margin; all five values are
            /// replaced together.
            /// </summary>
            public void Set(string edlPrinterPaperName, string targetPrinterPaperName, structSize paper, structRect margin, structSize dpi)
            {
                this.edlPrinterPaperName = edlPrinterPaperName;
                this.targetPrinterPaperName = targetPrinterPaperName;
                this.paper = paper;
                this.margin = margin;
                this.dpi = dpi;
            }

            public EdlPaperInfo()
            {
            }
        }

        /// <summary>
        /// The reference is not replaced outside SetDefaults, which creates a fresh instance on
        /// load; its contents change through EdlPaperInfo.Set.
        /// </summary>
        EdlPaperInfo edlPrinterPaperInfo = new EdlPaperInfo();
        public EdlPaperInfo EdlPrinterPaperInfo
        {
            [DebuggerStepThrough]
            get { return edlPrinterPaperInfo; }
        }

        /// <summary>Measured sRGB</summary>
        ColorProfileLB colorProfile;
        /// <summary>
        /// DoMeasureAndGenICC sets this to the measured image's profile, or to sRGB for raw images.
        /// </summary>
        public ColorProfileLB ColorProfileMeasurement
        {
            [DebuggerStepThrough]
            get { return colorProfile; }
            [DebuggerStepThrough]
            set { colorProfile = value; }
        }

        /// <summary>
        /// Set to an empty string by the constructor and SetDefaults, and not written anywhere else
        /// in this class.
        /// </summary>
        string iccFileNameInCache = "";
        public string IccFileNameInCache { get { return iccFileNameInCache; } }

        /// <summary>
        /// Read by IccGetInputColorspaceForPrinting; DoMeasureAndGenICC switches it to eSRGB for
        /// raw images unless it is eSPECIAL.
        /// </summary>
        enmInputICCMode iccInputModeForPrinting;
        public enmInputICCMode IccInputModeForPrinting
        {
            [DebuggerStepThrough]
            get { return iccInputModeForPrinting; }
            [DebuggerStepThrough]
            set { iccInputModeForPrinting = value; }
        }

        /// <summary>
        /// Used only when the input mode is eSPECIAL.
        /// </summary>
        private ColorProfileLB iccInputProfileCustom;
        public ColorProfileLB IccInputProfileCustom
        {
            [DebuggerStepThrough]
            get { return iccInputProfileCustom; }
            [DebuggerStepThrough]
            set { iccInputProfileCustom = value; }
        }

        /// <summary>
        /// Defaults to true in both the constructor and SetDefaults.
        /// </summary>
        private bool useCalibrationOnPrinting;
        public bool UseCalibrationOnPrinting
        {
            [DebuggerStepThrough]
            get { return useCalibrationOnPrinting; }
            [DebuggerStepThrough]
            set { useCalibrationOnPrinting = value; }
        }
        #endregion Paper Format

        /// <summary>
        /// Only forwards to the base implementation.
        /// </summary>
        public override bool Save(string fileName)
        {
            return base.Save(fileName);
        }

        /// <summary>
        /// color space profile corresp. for the input ICC mode for printing
        /// </summary>
        /// <returns></returns>
        public ColorProfileLB IccGetInputColorspaceForPrinting()
        {
            // eMEASURE returns the stored measured profile object itself, eSRGB a new sRGB profile
            // on every call, and eSPECIAL the custom profile; any other enum value yields null.
            ColorProfileLB profile;
            switch (IccInputModeForPrinting)
            {
                case enmInputICCMode.eMEASURE:
                    profile = ColorProfileMeasurement; // also measured
                    break;
                case enmInputICCMode.eSRGB:
                    profile = new ColorProfileLB(ColorProfileLB.eColorSpace.sRGB);         // NOT PSRGB
                    break;
                case enmInputICCMode.eSPECIAL:
                    profile = IccInputProfileCustom;
                    break;
                default:
                    profile = null;
                    break;
            }
            return profile;
        }

        /// <summary>
        /// Starts a new round without losing a finished result: a measured last entry is cloned and
        /// its unmeasured copy becomes the target, while an unmeasured entry is reused as is.
        /// </summary>
        public void PrepareMeasurement()
        {
            if (LastMeasurement.IsMeasured)
            {
                CloneLastMeasurement();
            }
        }

        /// <summary>
        /// can call callback to release UI
        /// </summary>
        public bool DoMeasureAndGenICC(LBBitmapCM image, string fileName, GenIccProfile iccGenerator, ProgressItem measureProgress, Action uiCallback)
        {
            // Stays false when measuring is canceled or the generator returns null; in both cases
            // the status, the stored profile and Description are left unchanged.
            bool result = false;
            Stopwatch timerMeasAndICC = new Stopwatch();
            timerMeasAndICC.Start();

            {
                {

                    // The worker measures the last chart in the image bitmap using that
                    // measurement's field size and morphing, converts colors with the image's own
                    // profile, and reports progress through measureProgress.
                    Thread threadMeasure = new Thread(new MeasureChartThread(LastMeasurement.Chart, image.Bitmap, LastMeasurement.FieldSizeRel, LastMeasurement.Morph, image.ColorProfile, measureProgress).DoMeasure);
                    threadMeasure.Start();

                    // uiCallback runs repeatedly on the calling thread until the worker ends, and
                    // at least once even if the worker has already finished.
                    do
                    {
                        uiCallback.Invoke();
                    }
                    while (threadMeasure.IsAlive); // measure is finished at this point
                    // Cancellation is read from the shared progress item only after the worker has
                    // ended.
                    if (!measureProgress.IsCanceled)
                    {
                        LastMeasurement.FileNameMeasure = fileName;
                        LastMeasurement.IsRawMeasurement = image.IsFromRaw;

                        // The calibration is rebuilt from all same-size measurements, including
                        // the new one, and the generator sees it only through the color
                        // simulation.
                        IColorSim colorSim = new ColorSim(GetColorCalibFromAllMeasurements());
                        byte[] iccProfileBytes = null;
                        // FileName here is the document's property, not the image fileName
                        // parameter.
                        iccProfileBytes = iccGenerator.GenIccProfileBytes(colorSim, uiCallback, FileName);

                        if (iccProfileBytes != null)
                        {
                            timerMeasAndICC.Stop();
                            IccProfileData = iccProfileBytes;  // calculate temporarily  to be able to look at it. will be saved to file later!
                            IgnoreICC = false;

                            // Remembers the image folder under the user setting colympImgPath.
                            CommonMethods.UserSettingsWrite("colympImgPath", Path.GetDirectoryName(fileName));
                            DateTime dateTimeICC = DateTime.Now;
                            TimeOfIccCalc = DateTime.Now;
                            // The log line holds a resource text, the date and time, the image
                            // path, then either the raw label or the image profile description,
                            // then the gamut volume.
                            Description += Environment.NewLine + WelviMex.Basic.Properties.Resources.MeasurementAcq + dateTimeICC.ToShortDateString() + " " + dateTimeICC.ToLongTimeString();
                            Description += " " + fileName;
                            Description += " " + (image.IsFromRaw ? WelviMex.Basic.Properties.Resources.Raw : image.ColorProfile.GetDescription());
                            // The gamut volume is divided by .17522, multiplied by 100 and shown
                            // with two decimals; a volume of 0.08761 prints as 50.00 %sRGB.
                            Description += WelviMex.Basic.Properties.Resources.GamutVolume + (iccGenerator.GamutVolume / .17522 * 100).ToString("F2") + " %sRGB";
                            // Raw images are treated as sRGB for printing: the measured profile
                            // becomes sRGB, and so does the input mode unless a special profile
                            // was chosen.
                            if (image.IsFromRaw)
                            {
                                ColorProfileMeasurement = new ColorProfileLB(ColorProfileLB.eColorSpace.sRGB);
                                if (IccInputModeForPrinting != enmInputICCMode.eSPECIAL)
                                {
                                    IccInputModeForPrinting = enmInputICCMode.eSRGB;
                                }
                            }
                            else
                            {
                                ColorProfileMeasurement = image.ColorProfile;
                            }

                            // Set last, so NoOfEffectiveMeasurements counts this entry and a later
                            // PrepareMeasurement clones it; raising the status to EvalFin unlocks
                            // Finish.
                            LastMeasurement.IsMeasured = true;
                            AdaptCaliStatus(enmStatus.EvalFin);
                            result = true;
                        }
                    }
                }
            }

            return result;
        }




        /// <summary>
        /// The SetDefaults method will be called during deserialisation.
        /// We just use it to give some field variables the desired
        /// settings/values that must be set/sane if field data will not be loaded.
        /// </summary>
        /// <param name="sc">Streaming context which is not used in this example.</param>
        [OnDeserializing]
        private void SetDefaults(StreamingContext sc)
        {
            edlPrinterPaperInfo = new EdlPaperInfo();
            wizPage = enmWizPage.Printer;
            // A loaded document whose stream lacks the status opens with pages up to Finish
            // available.
            caliStatus = enmStatus.EvalFin;

            // A stream without version data loads with empty version strings and file version 0.
            VersionOfAppCreate = "";
            VersionOfAppSave = "";
            nVersionFile = 0;

            colorProfile = new ColorProfileLB(ColorProfileLB.eColorSpace.sRGB);
            iccFileNameInCache = "";
            iccInputModeForPrinting = enmInputICCMode.eSRGB;
            iccInputProfileCustom = new ColorProfileLB(ColorProfileLB.eColorSpace.sRGB);
            useCalibrationOnPrinting = true;
        }

        /// <summary>
        /// Empty hook invoked after all fields have been restored.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {

        }

        /// <summary>
        /// New documents start at 597; deserialized ones get the stored value, or 0 from
        /// SetDefaults.
        /// </summary>
        protected int nVersionFile = 597;

        /// <summary>
        /// Static, so one list is shared by all PrintConfig documents and loaded once when the type
        /// is first used.
        /// </summary>
        private static WelviMex.Common.MruList mruList = LoadMruList();

        /// <summary>
        /// Loads the list from the fixed MRU path, passing 25 as the size argument.
        /// </summary>
        public static MruList LoadMruList()
        {
            return MruList.Load(WelviMex.Common.GlobalCnsts.ColympMruFilePath, 25);
        }


        /// <summary>
        /// Both accessors work on the shared static list, so setting it through one document
        /// affects all of them.
        /// </summary>
        public override MruList DocMruList
        {
            get { return mruList; }
            set { mruList = value; }
        }



        #region MULTITHREADING
        /// <summary>
        /// Bundles the measurement arguments so that DoMeasure can serve as a parameterless thread
        /// start.
        /// </summary>
        private class MeasureChartThread
        {
            private EdlChart chart;
            private LBBitmap bmp;
            private double fieldSize;
            private Morphing morphing;

            private ProgressItem progress;
            private ColorProfileLB colorProfile;

            public MeasureChartThread(EdlChart chart, LBBitmap bmp, double fieldSize, Morphing morphing, ColorProfileLB colorProfile, ProgressItem progress)
            {
                this.chart = chart;
                this.bmp = bmp;
                this.fieldSize = fieldSize;
                this.morphing = morphing;
                this.progress = progress;
                this.colorProfile = colorProfile;
            }

            /// <summary>
            /// Runs on the worker thread; it builds an RGB-to-XYZ converter from the profile bytes
            /// and measures into the chart object shared with the caller, which reads the results
            /// after the thread ends.
            /// </summary>
            public void DoMeasure()
            {

                ColorCalcRGBToXYZ col2XYZ = new ColorCalcRGBToXYZ(colorProfile.GetByteArray());
                chart.MeasureChart(bmp, fieldSize, morphing, progress, col2XYZ);
            }
        }
        #endregion MULTITHREADING

    }
}
