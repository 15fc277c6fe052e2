// Stand-in for Xamarin.Mac AppKit.NSColorSpace and NSColorRenderingIntent: a colour space is its
// ICC profile; Generic RGB and Adobe RGB (1998) are real profiles made with lcms2.
using System;
using Foundation;

namespace AppKit
{
	public enum NSColorRenderingIntent : long
	{
		Default = 0,
		AbsoluteColorimetric = 1,
		RelativeColorimetric = 2,
		Perceptual = 3,
		Saturation = 4
	}

	public class NSColorSpace : NSObject
	{
		readonly byte[] iccData;

		public NSColorSpace(NSData iccData) { this.iccData = iccData.ToArray(); }

		public NSData ICCProfileData => NSData.FromArray(iccData);

		internal byte[] IccBytes => iccData;

		static readonly Lazy<NSColorSpace> genericRgb = new Lazy<NSColorSpace>(() =>
			new NSColorSpace(NSData.FromArray(Lcms.CreateRgbProfile("Generic RGB Profile", 2.2, 0.64, 0.33, 0.30, 0.60, 0.15, 0.06))));

		static readonly Lazy<NSColorSpace> adobeRgb = new Lazy<NSColorSpace>(() =>
			new NSColorSpace(NSData.FromArray(Lcms.CreateRgbProfile("Adobe RGB (1998)", 563 / 256.0, 0.64, 0.33, 0.21, 0.71, 0.15, 0.06))));

		public static NSColorSpace GenericRGBColorSpace => genericRgb.Value;

		public static NSColorSpace AdobeRGB1998ColorSpace => adobeRgb.Value;
	}
}
