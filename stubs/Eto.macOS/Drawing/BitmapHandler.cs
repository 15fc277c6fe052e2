// Stand-in for Eto.Mac.Drawing.BitmapHandler: an Eto Bitmap whose ControlObject is an AppKit
// NSImage (the Xamarin.Mac stand-in) with one NSBitmapImageRep of Rgba8888 unpremultiplied
// SkiaSharp pixels.
using System;
using System.IO;
using System.Runtime.InteropServices;
using AppKit;
using Eto.Drawing;
using SkiaSharp;

namespace Eto.Mac.Drawing
{
	public class BitmapHandler : DrawingWidgetHandler, Bitmap.IHandler, IControlObjectSource
	{
		public BitmapHandler() { }

		public BitmapHandler(NSImage image) { Control = image; }

		public NSImage Control { get; private set; }

		public object ControlObject => Control;

		SKBitmap Pixels => Control.BitmapRep.Bitmap;

		public override IntPtr NativeHandle => Pixels.GetPixels();

		internal static SKImageInfo Rgba(int width, int height) => new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul);

		internal static NSImage ImageOf(SKBitmap bitmap, NSColorSpace colorSpace)
		{
			var rep = new NSBitmapImageRep(bitmap, colorSpace);
			var image = new NSImage(rep.Size);
			image.AddRepresentation(rep);
			return image;
		}

		public void Create(string fileName)
		{
			using (var stream = File.OpenRead(fileName))
				Create(stream);
		}

		public void Create(Stream stream) => Control = NSImage.FromStream(stream);

		public void Create(int width, int height, PixelFormat pixelFormat)
		{
			var bitmap = new SKBitmap(Rgba(width, height));
			bitmap.Erase(pixelFormat == PixelFormat.Format32bppRgba ? SKColors.Transparent : SKColors.Black);
			Control = ImageOf(bitmap, null);
		}

		public void Create(int width, int height, Graphics graphics) => Create(width, height, PixelFormat.Format32bppRgba);

		public void Create(Image image, int width, int height, ImageInterpolation interpolation)
		{
			var source = ((NSImage)image.ControlObject).BitmapRep;
			var bitmap = new SKBitmap(Rgba(width, height));
			bitmap.Erase(SKColors.Transparent);
			using (var canvas = new SKCanvas(bitmap))
			using (var skImage = SKImage.FromBitmap(source.Bitmap))
				canvas.DrawImage(skImage, SKRect.Create(width, height), GraphicsHandler.Sampling(interpolation, source.Bitmap.Width, width));
			Control = ImageOf(bitmap, source.ColorSpace);
		}

		public void Save(string fileName, ImageFormat format)
		{
			using (var stream = File.Create(fileName))
				Save(stream, format);
		}

		public void Save(Stream stream, ImageFormat format)
		{
			switch (format)
			{
				case ImageFormat.Png:
					Pixels.Encode(stream, SKEncodedImageFormat.Png, 100);
					break;
				case ImageFormat.Jpeg:
					Pixels.Encode(stream, SKEncodedImageFormat.Jpeg, 90);
					break;
				case ImageFormat.Tiff:
					var tiff = Control.BitmapRep.TiffRepresentation.ToArray();
					stream.Write(tiff, 0, tiff.Length);
					break;
				case ImageFormat.Bitmap:
					SaveBmp(stream);
					break;
				default:
					// Saving as Gif throws NotSupportedException in this stub, unlike Eto's Mac
					// platform, which can also save a bitmap as GIF.
					throw new NotSupportedException("Saving as " + format + " is not supported");
			}
		}

		/// <summary>24-bit BMP, rows bottom-up, alpha dropped.</summary>
		void SaveBmp(Stream stream)
		{
			int w = Pixels.Width, h = Pixels.Height, rowSize = (w * 3 + 3) & ~3;
			var writer = new BinaryWriter(stream);
			writer.Write((byte)'B'); writer.Write((byte)'M');
			writer.Write(54 + rowSize * h); writer.Write(0); writer.Write(54);
			writer.Write(40); writer.Write(w); writer.Write(h); writer.Write((short)1); writer.Write((short)24);
			writer.Write(0); writer.Write(rowSize * h); writer.Write(2835); writer.Write(2835); writer.Write(0); writer.Write(0);
			var row = new byte[rowSize];
			for (int y = h - 1; y >= 0; y--)
			{
				for (int x = 0; x < w; x++)
				{
					var c = Pixels.GetPixel(x, y);
					row[x * 3] = c.Blue; row[x * 3 + 1] = c.Green; row[x * 3 + 2] = c.Red;
				}
				writer.Write(row);
			}
			writer.Flush();
		}

		public Bitmap Clone(Rectangle? rectangle = null)
		{
			var rect = rectangle ?? new Rectangle(Size);
			var copy = new SKBitmap(Rgba(rect.Width, rect.Height));
			Pixels.ExtractSubset(copy, SKRectI.Create(rect.X, rect.Y, rect.Width, rect.Height));
			return new Bitmap(new BitmapHandler(ImageOf(copy.Copy(), Control.BitmapRep.ColorSpace)));
		}

		public Color GetPixel(int x, int y)
		{
			var c = Pixels.GetPixel(x, y);
			return Color.FromArgb(c.Red, c.Green, c.Blue, c.Alpha);
		}

		public Size Size => new Size(Pixels.Width, Pixels.Height);

		public BitmapData Lock() => new RgbaBitmapData(Widget as Image, Pixels);

		public void Unlock(BitmapData bitmapData) => Pixels.NotifyPixelsChanged();

		/// <summary>The live pixel buffer: 32 bits a pixel, bytes R, G, B, A.</summary>
		class RgbaBitmapData : BitmapData
		{
			public RgbaBitmapData(Image image, SKBitmap bitmap) : base(image, bitmap.GetPixels(), bitmap.RowBytes, 32, bitmap, false) { }

			// ARGB int <-> little-endian RGBA bytes: swap the red and blue bytes
			public override int TranslateArgbToData(int argb) => (argb & unchecked((int)0xFF00FF00)) | ((argb & 0xFF) << 16) | ((argb >> 16) & 0xFF);

			public override int TranslateDataToArgb(int bitmapData) => TranslateArgbToData(bitmapData);

			public override Color GetPixel(int x, int y) => Color.FromArgb(TranslateDataToArgb(Marshal.ReadInt32(Data, y * ScanWidth + x * 4)));

			public override void SetPixel(int x, int y, Color color) => Marshal.WriteInt32(Data, y * ScanWidth + x * 4, TranslateArgbToData(color.ToArgb()));
		}
	}
}
