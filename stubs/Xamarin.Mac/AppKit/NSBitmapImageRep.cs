// Stand-in for Xamarin.Mac AppKit.NSBitmapImageRep and NSColor: Rgba8888 unpremultiplied pixels
// (a SkiaSharp SKBitmap) tagged with an NSColorSpace (null when untagged); colour conversion
// through lcms2.
using System;
using System.IO;
using System.Runtime.InteropServices;
using CoreGraphics;
using Foundation;
using SkiaSharp;

namespace AppKit
{
	public class NSColor : NSObject
	{
		internal NSColor(NFloat red, NFloat green, NFloat blue, NFloat alpha)
		{
			RedComponent = red; GreenComponent = green; BlueComponent = blue; AlphaComponent = alpha;
		}

		public NFloat RedComponent { get; }
		public NFloat GreenComponent { get; }
		public NFloat BlueComponent { get; }
		public NFloat AlphaComponent { get; }
	}

	public class NSBitmapImageRep : NSImageRep
	{
		public NSBitmapImageRep(CGImage image)
			: this(image.Bitmap, image.ColorSpace?.IccData != null ? new NSColorSpace(NSData.FromArray(image.ColorSpace.IccData)) : null)
		{
		}

		/// <summary>Stand-in extra: wraps the pixels (not copied) with their colour space (null: untagged).</summary>
		public NSBitmapImageRep(SKBitmap bitmap, NSColorSpace colorSpace)
		{
			if (bitmap.ColorType != SKColorType.Rgba8888 || bitmap.AlphaType != SKAlphaType.Unpremul)
				throw new ArgumentException("NSBitmapImageRep stand-in needs Rgba8888 unpremultiplied pixels");
			Bitmap = bitmap;
			ColorSpace = colorSpace;
		}

		/// <summary>Stand-in extra: the live pixels; drawing on them changes the image.</summary>
		public SKBitmap Bitmap { get; }

		public NSColorSpace ColorSpace { get; }

		public override CGSize Size
		{
			get => new CGSize(Bitmap.Width, Bitmap.Height);
			set { }
		}

		public nint PixelsWide => Bitmap.Width;
		public nint PixelsHigh => Bitmap.Height;

		public IntPtr BitmapData => Bitmap.GetPixels();

		public NSData TiffRepresentation
		{
			get
			{
				var tiff = new MemoryStream();
				ImageCodec.WriteTiff(tiff, Bitmap, ColorSpace?.IccBytes, null, null);
				return NSData.FromArray(tiff.ToArray());
			}
		}

		public NSColor ColorAt(nint x, nint y)
		{
			var c = Bitmap.GetPixel((int)x, (int)y);
			return new NSColor(c.Red / 255f, c.Green / 255f, c.Blue / 255f, c.Alpha / 255f);
		}

		/// <summary>Pixels converted from this rep's profile (sRGB when untagged) into the target space.</summary>
		public NSBitmapImageRep ConvertingToColorSpace(NSColorSpace targetSpace, NSColorRenderingIntent renderingIntent)
		{
			var converted = new SKBitmap(ImageCodec.Rgba(Bitmap.Width, Bitmap.Height));
			if (Bitmap.RowBytes != Bitmap.Width * 4 || converted.RowBytes != converted.Width * 4)
				throw new NotSupportedException("Padded pixel rows");
			Lcms.Transform(Bitmap.GetPixels(), converted.GetPixels(), Bitmap.Width * Bitmap.Height, ColorSpace?.IccBytes, targetSpace.IccBytes, renderingIntent);
			converted.NotifyPixelsChanged();
			return new NSBitmapImageRep(converted, new NSColorSpace(targetSpace.ICCProfileData));
		}

		/// <summary>The same pixel values (copied), tagged with another colour space.</summary>
		public NSBitmapImageRep RetaggedWithColorSpace(NSColorSpace newSpace) =>
			new NSBitmapImageRep(Bitmap.Copy(), new NSColorSpace(newSpace.ICCProfileData));
	}
}
