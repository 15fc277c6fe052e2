// Stand-in for Xamarin.Mac CoreGraphics: CGSize/CGPoint/CGRect, CGImage (SkiaSharp pixels plus a
// colour space), CGColorSpace (ICC bytes or none) and CGBitmapContext (draws images scaled with
// high-quality Skia sampling).
using System;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace CoreGraphics
{
	public struct CGSize
	{
		public CGSize(NFloat width, NFloat height) { Width = width; Height = height; }

		public NFloat Width { get; set; }
		public NFloat Height { get; set; }
	}

	public struct CGPoint
	{
		public static readonly CGPoint Empty;

		public CGPoint(NFloat x, NFloat y) { X = x; Y = y; }

		public NFloat X { get; set; }
		public NFloat Y { get; set; }
	}

	public struct CGRect
	{
		public CGRect(NFloat x, NFloat y, NFloat width, NFloat height) { Location = new CGPoint(x, y); Size = new CGSize(width, height); }

		public CGRect(CGPoint location, CGSize size) { Location = location; Size = size; }

		public CGPoint Location { get; set; }
		public CGSize Size { get; set; }
		public NFloat X => Location.X;
		public NFloat Y => Location.Y;
		public NFloat Width => Size.Width;
		public NFloat Height => Size.Height;
	}

	public enum CGInterpolationQuality { High = 3 }

	public enum CGImageAlphaInfo { NoneSkipLast = 5 }

	public enum CGColorSpaceModel { Unknown = -1, Monochrome, RGB, CMYK }

	public class CGColorSpace : IDisposable
	{
		/// <summary>ICC profile of the space, or null for an untagged (device RGB) space.</summary>
		internal readonly byte[] IccData;

		internal CGColorSpace(byte[] iccData) { IccData = iccData; }

		public static CGColorSpace CreateDeviceRGB() => new CGColorSpace(null);

		/// <summary>The model named by the profile's data colour space (header bytes 16-19); untagged is RGB.</summary>
		public CGColorSpaceModel Model =>
			IccData == null || IccData.Length < 20 ? CGColorSpaceModel.RGB :
			System.Text.Encoding.ASCII.GetString(IccData, 16, 4) switch { "RGB " => CGColorSpaceModel.RGB, "GRAY" => CGColorSpaceModel.Monochrome, "CMYK" => CGColorSpaceModel.CMYK, _ => CGColorSpaceModel.Unknown };

		public void Dispose() { }
	}

	public class CGImage : IDisposable
	{
		/// <summary>Pixels, Rgba8888 unpremultiplied.</summary>
		internal readonly SKBitmap Bitmap;

		internal CGImage(SKBitmap bitmap, CGColorSpace colorSpace) { Bitmap = bitmap; ColorSpace = colorSpace; }

		public CGColorSpace ColorSpace { get; }
		public nint Width => Bitmap.Width;
		public nint Height => Bitmap.Height;
		public nint BitsPerComponent => 8;

		public void Dispose() { }
	}

	public class CGBitmapContext : IDisposable
	{
		readonly SKBitmap bitmap;
		readonly CGColorSpace colorSpace;

		/// <summary>Only a context that allocates its own 8-bit RGB memory (data = IntPtr.Zero) is supported; alpha is skipped.
		/// As in CoreGraphics, an alpha layout that skips a channel needs an RGB colour space.</summary>
		public CGBitmapContext(IntPtr data, nint width, nint height, nint bitsPerComponent, nint bytesPerRow, CGColorSpace colorSpace, CGImageAlphaInfo bitmapInfo)
		{
			if (data != IntPtr.Zero)
				throw new NotSupportedException("CGBitmapContext stand-in allocates its own memory");
			if (colorSpace.Model != CGColorSpaceModel.RGB)
				throw new Exception("Could not create a bitmap context for this colour space and alpha layout");
			bitmap = new SKBitmap(new SKImageInfo((int)width, (int)height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
			bitmap.Erase(SKColors.Black);
			this.colorSpace = colorSpace;
		}

		public CGInterpolationQuality InterpolationQuality { get; set; }

		/// <summary>Draws the image scaled into rect (CoreGraphics coordinates: origin at the bottom left).</summary>
		public void DrawImage(CGRect rect, CGImage image)
		{
			var dest = SKRect.Create((float)rect.X, bitmap.Height - (float)(rect.Y + rect.Height), (float)rect.Width, (float)rect.Height);
			using (var canvas = new SKCanvas(bitmap))
			using (var img = SKImage.FromBitmap(image.Bitmap))
				canvas.DrawImage(img, dest, Sampling(image.Bitmap.Width, dest.Width));
			// No alpha channel: the result is opaque
			var pixels = bitmap.GetPixelSpan();
			for (int i = 3; i < pixels.Length; i += 4)
				pixels[i] = 255;
		}

		internal static SKSamplingOptions Sampling(float sourceWidth, float destWidth) =>
			destWidth < sourceWidth ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKCubicResampler.Mitchell);

		public CGImage ToImage() => new CGImage(bitmap.Copy(), colorSpace);

		public void Dispose() => bitmap.Dispose();
	}
}
