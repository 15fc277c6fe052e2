using System;
using System.Collections.Generic;
using System.Globalization;
using MathNet.Numerics.LinearAlgebra;
using System.Diagnostics;
using System.IO;
using WelviMex.Common;
using System.Linq;
using AppKit;
using Eto.Drawing;
using Eto.Mac;
using Eto.Mac.Drawing;
using CoreGraphics;
using ImageIO;
using Foundation;
using CoreFoundation;
using MobileCoreServices;
using System.Runtime.CompilerServices;

namespace WelviMex.Basic
{
	public class LanguageSettings
	{
		public enum LanguageUI
		{
			eAuto = 0,
			edeDE = 1,
			efrFR = 2,
			eenUS = 3
		}

        public enum LanguageManual
        {
            eDefault = 0,
            eDE = 1,
            eFR = 2,
            eEN = 3
        }

        public static CultureInfo CultureInfoFromLangSetting(LanguageUI langSett)
		{
			switch (langSett)
			{
				// eAuto and any unknown value follow the installed system UI culture.
				case LanguageUI.eAuto:   return                          CultureInfo.InstalledUICulture;
				case LanguageUI.edeDE:   return new CultureInfo("de-DE");
				case LanguageUI.efrFR:   return new CultureInfo("fr-FR");
				case LanguageUI.eenUS:   return new CultureInfo("en-US");
				default:                 return CultureInfo.InstalledUICulture;
			}
		}

		public static LanguageUI UserSettLangUI
		{
			// A missing or non-int setting becomes 0, which is eAuto. The manual setting below
			// falls back the same way to eDefault.
			get { return (LanguageUI)(CommonMethods.UserSettingsRead("languageSetting", null) as int?).GetValueOrDefault(); }
			set { CommonMethods.UserSettingsWrite("languageSetting", (int)value); }
		}

		public static LanguageManual UserSettLangManual
		{
			get { return (LanguageManual)(CommonMethods.UserSettingsRead("languageManual", null) as int?).GetValueOrDefault(); }
			set { CommonMethods.UserSettingsWrite("languageManual", (int)value); }
		}

        public static string GetManualFilePath(string sDocFilePath, LanguageManual manual)
        {
            var filePath = (string)null;

            switch (manual)
            {
                // eDefault uses the German manual. An unknown enum value leaves the result null.
                case LanguageSettings.LanguageManual.eDefault: filePath = Path.Combine(sDocFilePath, "ManualMac_de.pdf"); break;
                case LanguageSettings.LanguageManual.eDE:      filePath = Path.Combine(sDocFilePath, "ManualMac_de.pdf"); break;
                case LanguageSettings.LanguageManual.eFR:      filePath = Path.Combine(sDocFilePath, "ManualMac_fr.pdf"); break;
                case LanguageSettings.LanguageManual.eEN:      filePath = Path.Combine(sDocFilePath, "ManualMac_en.pdf"); break;
            }
            return filePath;
        }

        public static string GetManualFilePath(string sDocFilePath)
        {
            return GetManualFilePath(sDocFilePath, UserSettLangManual);
        }

		/// <summary>
		/// Sets the user selected UI language of the app, needs restart of the app to take effect, see OnClosed
		/// </summary>
		public static void SetUILanguageOfCurrentApp()
		{
			// Only CurrentUICulture changes, so resource strings switch language while number and
			// date formatting keep the current culture.
			CultureInfo lang = CultureInfoFromLangSetting(LanguageSettings.UserSettLangUI);
			System.Threading.Thread.CurrentThread.CurrentUICulture   = lang;  // Get the strings in the chosen lanuguage (e.g. from RecourceDEE.resx)
		}
	}

	public class LBBitmap
	{
		public LBBitmap(Stream  stream, bool useICC)
		{
			nativeBitmap  = new Bitmap(stream);
			this.useICC   = useICC;

			// Otherwise the icc profile of embedded profile will not be used for subsequent display operations
			// Don't know why that is so...
			WorkaroundToUseEmbeddedProfileWhenImageIsDisplayed(NsBIR);
		}

		/// <summary>
		/// Reading BitmapData has to stay in the build, because the embedded profile is only
		/// applied for display after the bitmap data has been accessed once.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoOptimization)] // Do not optimize this function, otherwise workaround code would be optimized-out in release mode
		void WorkaroundToUseEmbeddedProfileWhenImageIsDisplayed(NSBitmapImageRep nsBIR)
		{
			if (nsBIR != null)
			{
				IntPtr ptr = nsBIR.BitmapData;
			}
		}

		bool useICC;

		public LBBitmap(int width, int height)
		{
			nativeBitmap = new Bitmap(width, height, PixelFormat.Format32bppRgba);
		}

		public LBBitmap(Bitmap nativeBitmap)
		{
			this.nativeBitmap = nativeBitmap;
		}

		public LBBitmap(LBBitmap other, int width, int height)
		{
			var nsImg    = other.NativeBitmap.ToNS();
			var nsCGImg  = nsImg.CGImage;
			// An RGB layout with alpha skipped needs an RGB colour space, so grey or CMYK sources
			// are drawn in device RGB.
			var colSpace = nsCGImg.ColorSpace.Model == CGColorSpaceModel.RGB ? nsCGImg.ColorSpace : CGColorSpace.CreateDeviceRGB();
			// The rows are drawn in that color space with alpha skipped, so the new bitmap
			// is 8-bit RGB without transparency, whatever the source format was.
			using (CGBitmapContext ctx = new CGBitmapContext(IntPtr.Zero, width, height, nsCGImg.BitsPerComponent, 0, colSpace, CGImageAlphaInfo.NoneSkipLast))
		    {
				ctx.InterpolationQuality = CGInterpolationQuality.High;
                ctx.DrawImage(new CGRect(0, 0, width, height), nsCGImg);

                var nsBIRrgb24 = new NSBitmapImageRep(ctx.ToImage());    // This is to be used in case the img pixgel format is not rpb24. rpg24 is required since NKalman works with pixel arrays and these need the rgb24 format
				var nsImgN     = new NSImage(new CGSize(width, height));
				nsImgN.AddRepresentation(nsBIRrgb24);
				nativeBitmap   = new Bitmap(new BitmapHandler(nsImgN));
            }
		}

		public int            Width                                   { get { return nativeBitmap.Width; } }

		public int            Height                                  { get { return nativeBitmap.Height; } }

		float                 xDpi = -1, yDpi = -1;

		public void           SetResolution(float xDpi, float yDpi)   { this.xDpi = xDpi; this.yDpi = yDpi; }

		NSBitmapImageRep      nsBIR;

		bool                  nsBIRFail;

		public NSBitmapImageRep NsBIR  // Create NSBitmapImageRep dynamically from LBBitmap
		{
			get
			{
				// The result is cached, and a failed lookup sets nsBIRFail, so the representations
				// are searched at most once until one is found.
				if (nsBIR == null && !nsBIRFail)
				{
					var nsImg = nativeBitmap.ControlObject as NSImage;      // Underlying bitmap handler is BitmapHandler
					nsBIR     = nsImg?.BestRepresentationForDevice(null) as NSBitmapImageRep;
					if (nsBIR != null) 
						return nsBIR;

					nsBIR = nsImg?.BestRepresentation(new CGRect(CGPoint.Empty, nsImg.Size), null, null) as NSBitmapImageRep;
					if (nsBIR != null) 
						return nsBIR;

                    // Last resort: take the first bitmap representation of any kind. nsImg is
                    // dereferenced here without a null check.
                    foreach (NSImageRep rep in nsImg.Representations())
                    {
                        nsBIR = rep as NSBitmapImageRep;
                        if (nsBIR != null)
                            break;
                    }
					nsBIRFail = (nsBIR == null);
				}

				return nsBIR;
			}
		}

		public Vector         GetPixel(int x, int y)
		{
			// Without ICC the raw representation values are read directly. With ICC, or when no
			// representation exists, the color comes through the Eto bitmap.
			if (!useICC && NsBIR != null)
			{
				var c = NsBIR.ColorAt(x, y);
				return HeMe.NewVect3(c.RedComponent, c.GreenComponent, c.BlueComponent);
			}

			// Pixel color value in color internal color space
			return CreateVectFromColor(nativeBitmap.GetPixel(x, y));
		}

		public void           FillRectangle(Vector color, int x, int y, int width, int height)
		{
			using (var g = new Graphics(NativeBitmap))
			      g.FillRectangle(new SolidBrush(CreateColorFrom01(color)), x, y, width, height);
		}

		public void           DrawString(string sText, int x, int y, int fontSizePixel)
		{
			using (var g = new Graphics(nativeBitmap))
			{
				// Converts the pixel size to points for the current DPI; at 144 DPI a 20-pixel
				// font becomes 10 pt.
				var font = Fonts.Sans(fontSizePixel * 72f / g.DPI, FontStyle.None, FontDecoration.None);
				g.DrawText(font, Colors.Black, x, y, sText);
			}
		}

		public void           SaveAsTiff(string fileName)  // Mac && MonoDevelop can only write alpha channel for PNG images.PNG is not useable as working format due to bad compression time
		{
			try
			{                                                                    
				var img        = (nativeBitmap.ControlObject as NSImage)?.CGImage;  
				if (img == null)
					throw new Exception("CGImage object null");
				var dst        = CGImageDestination.Create(NSUrl.FromFilename(fileName), (string)UTType.TIFF, 1);
				var imgProps   = new CGImageProperties();
				// DPI is written only after SetResolution has been called with positive values,
				// because the default of -1 means unknown.
				if (xDpi > 0 && yDpi > 0) // Write DPI for TIF when DPI is known. PhotoShop only takes Dpi of all images incl jpg
				{
					imgProps.DPIHeightF = yDpi;  
					imgProps.DPIWidthF  = xDpi;
				}
				dst.AddImage(img, imgProps.Dictionary);
				dst.Close(); 
			}
			catch (Exception exc)
			{
				nativeBitmap.Save(fileName, ImageFormat.Tiff);
				HeMe.ExceptionMessageBox(exc, Properties.Resources.Error_NotSetDPI, Properties.Resources.Error_Warn);
			}
		}

		/// <summary>
		/// The pixels are converted to the target profile. The retag methods below only reassign
		/// the profile and leave the values unchanged.
		/// </summary>
		public LBBitmap       CreateColorConvertedBitmap(byte[] targetProfile, NSColorRenderingIntent renderingIntent = NSColorRenderingIntent.Default)
		{
			using (var data = NSData.FromArray(targetProfile))
			using (var colSp = new NSColorSpace(data))
			{
				var obirNew = NsBIR.ConvertingToColorSpace(colSp, renderingIntent);
				var imgNew  = new NSImage(NsBIR.Size);
                imgNew.AddRepresentation(obirNew);
				return new LBBitmap(new Bitmap(new BitmapHandler(imgNew)));
			}
		}

		public LBBitmap       CreateBitmapRetaggedICC(byte[] targetProfile)
		{
			using (var data = NSData.FromArray(targetProfile))
			using (var colSp = new NSColorSpace(data))
				return CreateBitmapRetaggedNSColorSpace(colSp);
		}

		public LBBitmap       CreateBitmapRetaggedNSColorSpace(NSColorSpace nsColorSpace)
		{
			var obirNew = NsBIR.RetaggedWithColorSpace(nsColorSpace);
			var imgNew  = new NSImage(NsBIR.Size);
			imgNew.AddRepresentation(obirNew);

			return new LBBitmap(new Bitmap(new BitmapHandler(imgNew))) { xDpi = xDpi, yDpi = yDpi };  // Clone by saving in tip file and loading from memstream is fault-prone
		}

		/// <summary> Create color value from from rgb vector with components in [0,1]  </summary>
		public static Eto.Drawing.Color  CreateColorFrom01(Vector rgb01)
		{
			// Each channel is rounded to nearest and clamped: 0.5 gives 128, while 1.2 gives 306,
			// which is clamped to 255.
			return Color.FromArgb(HeMe.Bound((int)(rgb01[0] * 255 + 0.5), 0, 255),
				                  HeMe.Bound((int)(rgb01[1] * 255 + 0.5), 0, 255),
				                  HeMe.Bound((int)(rgb01[2] * 255 + 0.5), 0, 255));
		}

		/// <summary> Create vector (RGB with components in [0,1]) from color  </summary>
		public static Vector             CreateVectFromColor(Eto.Drawing.Color c)
		{
			return new Vector(3) { [0] = ((double)c.R) / 255, [1] = ((double)c.G) / 255, [2] = ((double)c.B) / 255 };
		}

		Bitmap                nativeBitmap;

		public Bitmap         NativeBitmap                            { get { return nativeBitmap; } }
	}

	/// <summary>
	///  CM = Color managed
	///  Is used for image loading: possible jpeg, tif, png, raw
	/// </summary>
	public class LBBitmapCM
	{
		bool          isFromRaw;
		LBBitmap      myBitmap;
		ColorProfileLB colorProfile;

		public        LBBitmapCM(string fileName, double maxWidthOrHeight = 1600)
		{
			LBBitmap loadedBitmap = null;
			Stream   stream       = null;

			if (CommonMethods.IsImageFile(fileName, CommonMethods.ImageFileType.ImageNoRaw))
			{
				stream       = new FileStream(fileName, FileMode.Open, FileAccess.Read);
				loadedBitmap = new LBBitmap(stream, false);
				stream.Close();
			}
			else
			{
				try
				{
					// RAW file is converted by the bundled dcraw_emu, which writes a TIFF to stdout
					var process = new Process
					{
						StartInfo =
						{
							FileName               = NSBundle.MainBundle.PathForResource("dcraw_emu", null, null),
							Arguments              = string.Format("-c 0 -Z - -T -t 0 -w -W -h -o 3 -g 2.2 0 \"{0}\"", fileName.Replace("\"", "\\\"")),
							UseShellExecute        = false,
							RedirectStandardOutput = true,
							CreateNoWindow         = true
						}
					};
					process.Start();
					stream = new MemoryStream();
					// Standard output is copied in full before WaitForExit; waiting first can
					// block once the pipe buffer fills with TIFF data.
					process.StandardOutput.BaseStream.CopyTo(stream);
					stream.Seek(0, SeekOrigin.Begin);
					process.WaitForExit();
					// Only a positive exit code counts as failure. The error is shown and then
					// rethrown, so the caller still has to handle it.
					if (process.ExitCode > 0)
						throw new Exception(string.Format(Properties.Resources.Error_File_0_Invalid_RAW_Format, fileName));

					loadedBitmap = new LBBitmap(stream, false);
					isFromRaw    = true;
				}
				catch (Exception exc)
				{
					HeMe.ExceptionMessageBox(exc, Properties.Resources.Error_Unable_to_read_raw_file, Properties.Resources.Error_colymp_Error);
					throw;
				}
			}

			// Scale down so that the smaller side does not exceed maxWidthOrHeight
			var scale = maxWidthOrHeight / Math.Min(loadedBitmap.Height, loadedBitmap.Width);
			if (scale < 1)
				myBitmap    = new LBBitmap(loadedBitmap, (int)(loadedBitmap.Width * scale + 0.5), (int)(loadedBitmap.Height * scale + 0.5));
			else
				myBitmap    = loadedBitmap;

			// There can be an embedded color profile inside of some image files
			var iccProfileData = loadedBitmap?.NsBIR?.ColorSpace?.ICCProfileData?.ToArray();

			colorProfile = iccProfileData != null ? new ColorProfileLB(iccProfileData, false) : null;
			if (colorProfile == null)   // No embedded color profile, assume sRGB
				colorProfile = new ColorProfileLB(ColorProfileLB.eColorSpace.sRGB);
        }

		public LBBitmap  Bitmap                 { get { return myBitmap;        } }
		public ColorProfileLB ColorProfile         { get { return colorProfile;    } }
		public bool      IsFromRaw              { get { return isFromRaw;       } }
	}

	/// <summary>
	/// Class for morphing (dissolving of base vectors)
	/// </summary>
	[Serializable]
	public class Morphing : EdlObject
	{
		public        Morphing()
		{
			// Grid initialization with morphing precision 2 -> 2x2 array of 2D vectors
			lut = new MultiDim(2, 2);
			lut[new[] { 0, 0 }] = new Vector(new double[] {0.1, 0.1 });
			lut[new[] { 0, 1 }] = new Vector(new double[] {0.1, 0.9 });
			lut[new[] { 1, 0 }] = new Vector(new double[] {0.9, 0.1 });
			lut[new[] { 1, 1 }] = new Vector(new double[] {0.9, 0.9 });
		}

        public Vector OrigToMorphed(Vector orig)
		{
			return lut.CalcInterpol(orig);
		}

       	/// <summary>
       	/// There is no inverse mapping: the morphed coordinate is returned as is.
       	/// </summary>
       	public Vector MorphedToOrig(Vector morphed)
		{
			return morphed;
		}

		void GenLutForNewPrecision(int newPrecision)
		{
			var lutNew = new MultiDim(2, newPrecision);

			var noOfElements = lutNew.CalcLutLength();
			for (var i = 0; i < noOfElements; i++)
			{
				// 2-dim index on new precision
				var v  = HeMe.CreateVectFromArray(lutNew.CalcMDimIndex(i));

				// Normalize to range [0,1] by dividing by maximum possible value
				v *= 1.0/(newPrecision - 1);

				// New pixel with value from target range is inserted on new resolution
				lutNew[i] = lut.CalcInterpol(v);
			}
			lut = lutNew;
		}


		/// <summary>
		/// Doubling the intervals keeps every old node on the new grid: 2 -&gt; 3 -&gt; 5 -&gt; 9
		/// -&gt; 17. Growth stops once the precision reaches 20 or more.
		/// </summary>
		public void IncPrecision() { if (Precision <  20) GenLutForNewPrecision((Precision - 1) * 2 + 1); }

        /// <summary>
        /// Halving the intervals returns 17 -&gt; 9 -&gt; 5 -&gt; 3 -&gt; 2; the minimum precision
        /// is 2.
        /// </summary>
        public void DecPrecision() { if (Precision >  2 ) GenLutForNewPrecision((Precision - 1) / 2 + 1); }

		public Vector GetGridElement(int[] indexXY)   { return lut[indexXY]; }

		public int    Precision      { get { return lut.CountPerDim; } }

		public Vector[] AllGridElements  { get { return lut.Lut;           } }


		MultiDim lut;
	}

	public class MultiDimDimMismatchException : Exception
	{
		public MultiDimDimMismatchException() : base(Properties.Resources.Error_Mismatch_of_Dimensions) {}
	}
}
