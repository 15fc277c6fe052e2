/*
 * Wraps a PrintConfig document for an Eto UI on macOS. It forwards the config's properties and
 * re-raises the config's PropertyChanged events under the view model's own property names. Print
 * settings live in the Eto PrintSettings object. They are archived into the config as two byte
 * arrays before saving and before any change check, and rebuilt from those arrays on Load. A
 * cloned backup of the config, taken after New, Load and a successful Save, is compared with the
 * current config to detect unsaved edits. The chart bitmap and two sample previews are built
 * lazily and cached until their inputs change.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using AppKit;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Foundation;
using WelviMex.Basic;
using WelviMex.Common;
using WelviMex.MultiPlatformUI.Properties;
using WelviMex.ProfilerBasic;
using static WelviMex.Common.PrintConfig;

namespace WelviMex.Profiler
{
	public class FormEtoProfilerViewModel : WelviMex.Basic.INPCBase
	{
		private LBBitmap bitmap;
		private PrintConfig configBkp;
        private LBBitmap imgSampleCC;
        private LBBitmap imgSampleNoCC;

        public PrintSettings PrintSettings { get; set; } = new PrintSettings();
        private PrintConfig config = new PrintConfig();
        private LBBitmapCM imgSample = new LBBitmapCM(NSBundle.MainBundle.PathForResource("AdditionalFiles/ColympPrintTest.jpg", null), 1600);

        public LiPo LiPo { get; set; } = new LiPo();

        private string nameImgSample = "Demo";

		public FormEtoProfilerViewModel()
		{
			config = new PrintConfig();
			config.PropertyChanged += Config_PropertyChanged;
			// Taking the backup here makes a fresh view model count as unchanged until the config
			// is edited.
			UpdateBackup();
		}

        /// <summary>
        /// Maps config property names to the view model properties the UI binds to; names not
        /// listed here are not forwarded. A FileName change also drops the cached chart bitmap,
        /// since the chart is rendered with the file name.
        /// </summary>
        private void Config_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case nameof(PrintConfig.FileName):
					Bitmap = null;
					OnPropertyChanged(nameof(FileName));
					break;
				case nameof(PrintConfig.Description):
					OnPropertyChanged(nameof(Description));
					break;
				case nameof(PrintConfig.CaliStatus):
					OnPropertyChanged(nameof(Status));
					OnPropertyChanged(nameof(StatusShowDry));
					break;
                case nameof(PrintConfig.NoOfEffectiveMeasurements):
                    OnPropertyChangedNoOfMeasurements();
                    break;
                case nameof(PrintConfig.IccProfileData):
                    OnPropertyChanged(nameof(HasICCData));
					break;
			}
		}

        public void PrintSettingsChanged()
        {
            OnPropertyChanged(nameof(IsNotGenericRGBInSettings));
        }

        /// <summary>
        /// True when output would not stay in Generic RGB: a non-empty color matching mode other
        /// than application matching, a custom profile that cannot be read (File.ReadAllBytes also
        /// throws when no print info or profile name is present), or profile bytes that differ from
        /// Generic RGB's ICC data.
        /// </summary>
        public bool IsNotGenericRGBInSettings
        {
            get
            {
                var panel = PrintSettings.ControlObject as NSPrintInfo;
                var rgbName = panel?.PrintSettings["AP_ColorMatchingMode"] as NSString;
                if (rgbName != null && rgbName.Length > 0 && rgbName != "AP_ApplicationColorMatching")
                    return true;

                var dic = panel?.PrintSettings["PMCustomProfileDictionaryStr"] as NSMutableDictionary;
                // Only the first value of the custom profile dictionary is checked.
                var filename = dic?.Values?.FirstOrDefault() as NSString;
                byte[] data;
                try
                {
                    data = File.ReadAllBytes(filename);
                }
                catch (Exception)
                {
                    return true;
                }
                if (!HeMe.ValueEqual(NSColorSpace.GenericRGBColorSpace.ICCProfileData.ToArray(), data))
                    return true;
                return false;
            }
        }

        public enmStatus Status => Config.CaliStatus;

		/// <summary>
		/// Relies on the enum's numeric order: every status declared before PrintDryFin counts as
		/// not yet dry.
		/// </summary>
		public bool StatusShowDry => (int)Config.CaliStatus < (int)enmStatus.PrintDryFin;

		// tries to adapt to status and returns true if could set it
        public bool AdaptStatus(PrintConfig.enmStatus newStatus)
        {
            return Config.AdaptCaliStatus(newStatus);
        }

        /// <summary>
        /// With one measurement: None is false, NotNone is true and Multiple is false.
        /// OnPropertyChangedNoOfMeasurements raises all four together.
        /// </summary>
        public bool NoOfMeasurementsNone { get => (config.NoOfEffectiveMeasurements < 1); }
        public bool NoOfMeasurementsNotNone { get => (config.NoOfEffectiveMeasurements >= 1); }
        public bool NoOfMeasurementsMultiple { get => (config.NoOfEffectiveMeasurements >= 2); }
        public int NoOfMeasurements { get => Config.NoOfEffectiveMeasurements; }

        public string FileName
		{
			get => Config.FileName;
			set => Config.FileName = value;
		}

		/// <summary>
		/// Empty string when no print info or printer is set.
		/// </summary>
		public string PrinterName { get => (PrintSettings?.ControlObject as NSPrintInfo)?.Printer?.Name ?? "";	}

        public string Description
		{
			get => Config.Description;
			set => Config.Description = value;
		}

		public LBBitmap Bitmap
		{
			get
			{
				// The chart bitmap is built lazily and cached until FileName changes or another
				// document is loaded or made new, which clears it.
				if (bitmap == null)
				{
					// A missing chart is created and given the CreateEquiRGBLayout(10) layout
					// before rendering, so the getter always has a chart to draw.
					if (config.LastMeasurement.Chart == null)
						config.LastMeasurement.Chart = new EdlChart();
					if (!config.LastMeasurement.Chart.IsLayoutDefined)
						config.LastMeasurement.Chart.CreateEquiRGBLayout(10);
					var lbitmap = config.LastMeasurement.Chart.CreateBitmap(FileName);
					// The rendered chart is retagged, not converted, as Generic RGB.
					bitmap = lbitmap.CreateBitmapRetaggedNSColorSpace(NSColorSpace.GenericRGBColorSpace);
				}
				return bitmap;
			}
			// Setting null makes the next read rebuild the chart.
			set => changeProperty(ref bitmap, value);
		}

		public void SetTimeOfPrintChart(DateTime time, string msg)
		{
			Config.SetTimeOfPrintChart(time, msg);
		}

		public DateTime TimeOfLastPrint => Config.TimeOfLastPrint;

		public bool HasName => Config.HasName;

		public string LastMeasurementFileName
        {
			get => Config.LastMeasurement.FileNameMeasure;
			set => Config.LastMeasurement.FileNameMeasure = value;
        }

		public string LastMeasurementChartExportFileName
        {
			get => Config.LastMeasurement.FileNameChartExport;
			set => Config.LastMeasurement.FileNameChartExport = value;
        }

		public void PrepareMeasurement()
        {
			Config.PrepareMeasurement();
		}

		public Morphing LastMorphing
		{
			get => Config.LastMeasurement.Morph;
			set => Config.LastMeasurement.Morph = value;
        }

		public double LastFieldSize
		{
			get => Config.LastMeasurement.FieldSizeRel;
			set => Config.LastMeasurement.FieldSizeRel = value;
		}

		public EdlChart LastChart
		{
			get => Config.LastMeasurement.Chart;
			set => Config.LastMeasurement.Chart = value;
		}

		public void DeleteAllMeasurements()
        {
			Config.DeleteAllMeasurements();
        }

		public void DeleteLastMeasurement()
		{
			Config.DeleteLastMeasurement();
		}

		public bool DoMeasureAndGenICC(LBBitmapCM image, string fileName, GenIccProfile iccGenerator, ProgressItem measureProgress, System.Action uiCallback)
		{
			var ret = Config.DoMeasureAndGenICC(image, fileName, iccGenerator,  measureProgress, uiCallback);
			// Both sample previews are built from Config.IccProfileData, so after a successful
			// measurement they are dropped and rebuilt on the next read.
			if (ret)
			{
				// reset image
				imgSampleCC = null;
				imgSampleNoCC = null;
			}
			return ret;
        }

		public bool Save(string fileName)
        {
			// The print settings are copied into the config before saving, and the backup is
			// refreshed only after a successful save, so a saved document no longer counts as
			// changed and a failed one still does.
			UpdatePrintSettingsToConfig();
			var ret = config.Save(fileName);
			if (ret)
				UpdateBackup();
			return ret;
        }

		/// <summary>
		/// Archives the NSPrintInfo dictionary and its PrintSettings separately with
		/// NSKeyedArchiver. Load unarchives them in the same two steps. Save, UpdateBackup and
		/// HasChangedSinceNewOrLoad call this first, so their comparisons include the current
		/// printer choice.
		/// </summary>
		private void UpdatePrintSettingsToConfig()
		{
			var handler = PrintSettings.Handler as WidgetHandler<NSPrintInfo, PrintSettings>;
			var data1 = NSKeyedArchiver.ArchivedDataWithRootObject(handler.Control.Dictionary);
			config.PrinterSettings = data1.ToArray();
			var data2 = NSKeyedArchiver.ArchivedDataWithRootObject(handler.Control?.PrintSettings);
			config.PrinterSettings2 = data2.ToArray();
		}

        public void Load(string fileName)
        {
			var configLocal = EdlMRUDoc.Load(fileName) as PrintConfig;
			// If the file does not load as a PrintConfig, the current document and its settings
			// stay as they were.
			if (configLocal == null)
				return;
			config = configLocal;
			NSError error;
			// The print info is rebuilt from the archived dictionary first, and the archived print
			// settings are applied on top of it. Either part that cannot be unarchived is left out,
			// so the document still loads, with default settings for that part.
			var printInfo = new NSPrintInfo(NSKeyedUnarchiver.UnarchiveTopLevelObject(NSData.FromArray(Config.PrinterSettings), out error) as NSDictionary ?? new NSDictionary());
			NSError error2;
			var aDic = NSKeyedUnarchiver.UnarchiveTopLevelObject(NSData.FromArray(Config.PrinterSettings2), out error2) as NSMutableDictionary;
			if (aDic != null)
				printInfo.PrintSettings.SetValuesForKeysWithDictionary(aDic);
			// The rebuilt print info becomes both the shared instance and the Eto handler's
			// control, so dialogs and later archiving use it.
			NSPrintInfo.SharedPrintInfo = printInfo;
			(PrintSettings.Handler as WidgetHandler<NSPrintInfo, PrintSettings>).Control = printInfo;

			// The backup is taken after the print info is installed, so re-archiving it right away
			// matches the loaded state.
			UpdateBackup();
			CommonMethods.UserSettingsWrite("colympDocPath", Path.GetDirectoryName(fileName));
			// The handler is attached to the newly loaded config. ConfigChanged then clears the
			// caches and announces every bound property.
			config.PropertyChanged += Config_PropertyChanged;
			ConfigChanged();
        }

        private void ConfigChanged()
        {
            // The chart and both previews depend on the config, so all three caches are reset.
            bitmap = null;
            imgSampleCC = null;
            imgSampleNoCC = null;
			FireAllProperyChangedEvents();
        }

		/// <summary>
		/// Bitmap, PrinterName and the sample images are not announced here; bound views see their
		/// new values only when they read them again.
		/// </summary>
		private void FireAllProperyChangedEvents()
        {
			OnPropertyChanged(nameof(FileName));
			OnPropertyChanged(nameof(Description));
			OnPropertyChanged(nameof(Status));
			OnPropertyChanged(nameof(StatusShowDry));
			OnPropertyChanged(nameof(HasICCData));
            OnPropertyChanged(nameof(IsNotGenericRGBInSettings));
			OnPropertyChangedNoOfMeasurements();
		}

		private void OnPropertyChangedNoOfMeasurements()
        {
			OnPropertyChanged(nameof(NoOfMeasurementsNone));
			OnPropertyChanged(nameof(NoOfMeasurementsNotNone));
			OnPropertyChanged(nameof(NoOfMeasurementsMultiple));
			OnPropertyChanged(nameof(NoOfMeasurements));
		}

        public void SaveMRUList()
		{
			Config.DocMruList.Save();
		}

        /// <summary>
        /// Reading this property has a side effect: it rewrites the printer fields of the live
        /// config before comparing it with the backup.
        /// </summary>
        public bool HasChangedSinceNewOrLoad
        {
            get
            {
                UpdatePrintSettingsToConfig();
                return !config.ValueEqual(configBkp);
            }
        }

        public void UpdateBackup()
        {
            UpdatePrintSettingsToConfig();
            // The clone is what HasChangedSinceNewOrLoad compares against with ValueEqual.
            configBkp = config.Clone() as PrintConfig;
        }

        public void New()
        {
            config = new PrintConfig();
            // The backup is taken before the handler is attached and before listeners are told the
            // document changed.
            UpdateBackup();
			config.PropertyChanged += Config_PropertyChanged;
			ConfigChanged();
        }

		public void ExportICCFile(string fileName)
        {
			Config.ExportICCFile(fileName);
        }

		/// <summary>
		/// True only when the profile data has at least one byte.
		/// </summary>
		public bool HasICCData =>  Config.IccProfileData.LengthOrZero() >  0;

	    public string IccFileName => Config.FileNameICCImpex;
		public MruList MruItems => Config.DocMruList;

        public enmWizPage WizPage { get => Config.WizPage; set => Config.WizPage = value; }

        private PrintConfig Config => config;

        public enmRendIntent RendIntent 
		{ 
			get => rendIntent;
			set
			{
				// Only the corrected preview depends on the intent. The uncorrected preview keeps
				// its cache, and ImgSamplePrint is not cached.
				if (changeProperty(ref rendIntent, value))
					imgSampleCC = null;
			}
		}
		
		private NSColorRenderingIntent NSRendIntent
		{
			get
			{
				// Any intent not listed here maps to Default.
				switch (RendIntent)
				{
					case enmRendIntent.eINTENT_PERCEPTUAL:
						return NSColorRenderingIntent.Perceptual;
					case enmRendIntent.eINTENT_RELATIVE_COLORIMETRIC:
						return NSColorRenderingIntent.RelativeColorimetric;
					case enmRendIntent.eINTENT_SATURATION:
						return NSColorRenderingIntent.Saturation;
					case enmRendIntent.eINTENT_ABSOLUTE_COLORIMETRIC:
						return NSColorRenderingIntent.AbsoluteColorimetric;
					default:
						return NSColorRenderingIntent.Default;
				}
			}
		}

		public string NameImgSample { get => nameImgSample; private set => nameImgSample = value; }
		private PrintConfig.enmRendIntent rendIntent;

		public void LoadImgSample(string fileName)
        {
            // Replacing the sample invalidates both previews. NameImgSample then holds the full
            // path given, not a short name.
            imgSample = new LBBitmapCM(fileName, 20000);
            imgSampleCC = null;
            imgSampleNoCC = null;
			NameImgSample = fileName;
        }

		public LBBitmap ImgSample => imgSample.Bitmap;

		public LBBitmap ImgSampleCC 
		{ 
			get 
			{
				if (imgSampleCC == null)
				{
	                // The sample is converted with the config's ICC profile at the chosen intent.
	                // That result is then converted to Adobe RGB (1998) with relative colorimetric
	                // for display.
	                var image = WorkaroundForAbsCol();
	                image = image.CreateColorConvertedBitmap(Config.IccProfileData, NSRendIntent);
					var adobeProfile = NSColorSpace.AdobeRGB1998ColorSpace.ICCProfileData.ToArray();
					imgSampleCC = image.CreateColorConvertedBitmap(adobeProfile, NSColorRenderingIntent.RelativeColorimetric);
				}

                return imgSampleCC; 
			} 
		}

        public LBBitmap ImgSampleNoCC 
		{ 
			get 
			{
				if (imgSampleNoCC == null)
				{
					// The sample is first brought to Generic RGB. Its pixel values are then
					// retagged, not converted, with the config's profile, so the same RGB numbers
					// are read through that profile before the Adobe RGB conversion.
					var rgbProfile = NSColorSpace.GenericRGBColorSpace.ICCProfileData.ToArray();
					var imageRgb = imgSample.Bitmap.CreateColorConvertedBitmap(rgbProfile, NSColorRenderingIntent.Default);

					var image = imageRgb.CreateBitmapRetaggedICC(Config.IccProfileData);
					var adobeProfile = NSColorSpace.AdobeRGB1998ColorSpace.ICCProfileData.ToArray();
					imgSampleNoCC = image.CreateColorConvertedBitmap(adobeProfile, NSColorRenderingIntent.RelativeColorimetric);
				}

				return imgSampleNoCC; 
			} 
		}

        public LBBitmap ImgSamplePrint
        {
            get
            {
				// Rebuilt on every read with the current intent. The converted pixels are retagged
				// as Generic RGB rather than converted again.
				var image = WorkaroundForAbsCol();
				image = image.CreateColorConvertedBitmap(Config.IccProfileData, NSRendIntent);
				var rgbProfile = NSColorSpace.GenericRGBColorSpace.ICCProfileData.ToArray();
				return image.CreateBitmapRetaggedICC(rgbProfile);
			}
        }

        /// <summary>
        /// For the absolute colorimetric intent only, the sample first goes through ROMM RGB with a
        /// perceptual conversion. Every other intent uses the sample unchanged.
        /// </summary>
        private LBBitmap WorkaroundForAbsCol()
        {
			// perhaps a bug in the color matching routine: so that we need to do a transformation to ROMM RGB first
			if (NSRendIntent == NSColorRenderingIntent.AbsoluteColorimetric)
				return imgSample.Bitmap.CreateColorConvertedBitmap(
                    WelviMex.Basic.Properties.Resources.ISO22028_2_ROMM_RGB,
                    NSColorRenderingIntent.Perceptual);
			else
				return imgSample.Bitmap;
        }

		public void showDoc(string anchor)
        {
            string filename = LanguageSettings.GetManualFilePath(NSBundle.MainBundle.PathForResource("AdditionalFiles", null));
			
			try
			{
				// The path is quoted so names with spaces reach "open" as one argument. A failure
				// is shown to the user in a message box, not rethrown.
				System.Diagnostics.Process.Start("open", "\"" + filename + "\"");
			}
			catch (Exception ex)
			{
				ex.ExceptionMessageBox();
			}
        }
    }
}
