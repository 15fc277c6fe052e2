// Stand-in helper behind Xamarin.Mac AppKit/ImageIO image files: decodes JPEG/PNG (SkiaSharp) and
// TIFF incl. 16-bit RGB (BitMiracle.LibTiff.NET) into Rgba8888 unpremultiplied pixels with the
// embedded ICC profile (JPEG APP2 ICC_PROFILE, PNG iCCP, TIFF tag 34675), and writes TIFF.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using BitMiracle.LibTiff.Classic;
using SkiaSharp;

namespace AppKit
{
	internal static class ImageCodec
	{
		public static SKImageInfo Rgba(int width, int height) => new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul);

		/// <summary>Decodes an image file's bytes; the ICC profile is null when none is embedded.</summary>
		public static SKBitmap Decode(byte[] bytes, out byte[] iccProfile)
		{
			if (bytes.Length > 4 && ((bytes[0] == 'I' && bytes[1] == 'I') || (bytes[0] == 'M' && bytes[1] == 'M')))
				return DecodeTiff(bytes, out iccProfile);

			using (var data = SKData.CreateCopy(bytes))
			using (var codec = SKCodec.Create(data))
			{
				if (codec == null)
					throw new ArgumentException("Unsupported or invalid image data");
				// A destination without colour space: Skia copies the pixel values unconverted
				var info = Rgba(codec.Info.Width, codec.Info.Height);
				var bitmap = new SKBitmap(info);
				var result = codec.GetPixels(info, bitmap.GetPixels());
				if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput)
					throw new ArgumentException("Image could not be decoded: " + result);
				iccProfile = codec.EncodedFormat == SKEncodedImageFormat.Jpeg ? JpegIcc(bytes) : codec.EncodedFormat == SKEncodedImageFormat.Png ? PngIcc(bytes) : null;
				return bitmap;
			}
		}

		static SKBitmap DecodeTiff(byte[] bytes, out byte[] iccProfile)
		{
			using (var tif = Tiff.ClientOpen("image", "r", new MemoryStream(bytes), new TiffStream()))
			{
				if (tif == null)
					throw new ArgumentException("Invalid TIFF data");
				int width = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
				int height = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
				var raster = new int[width * height];
				if (!tif.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT))
					throw new ArgumentException("TIFF could not be decoded");
				iccProfile = tif.GetField(TiffTag.ICCPROFILE)?[1].GetBytes();
				// The RGBA raster (R in the low byte) is premultiplied; convert to unpremultiplied
				var bitmap = new SKBitmap(Rgba(width, height));
				var handle = GCHandle.Alloc(raster, GCHandleType.Pinned);
				try
				{
					using (var premul = new SKPixmap(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul), handle.AddrOfPinnedObject()))
						premul.ReadPixels(bitmap.Info, bitmap.GetPixels(), bitmap.RowBytes);
				}
				finally
				{
					handle.Free();
				}
				return bitmap;
			}
		}

		static byte[] JpegIcc(byte[] b)
		{
			var chunks = new SortedDictionary<int, byte[]>();
			var tag = Encoding.ASCII.GetBytes("ICC_PROFILE\0");
			int i = 2;
			while (i + 4 <= b.Length && b[i] == 0xFF)
			{
				int marker = b[i + 1];
				if (marker == 0xFF) { i++; continue; }
				if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
				if (marker == 0xDA || marker == 0xD9)
					break;
				int len = (b[i + 2] << 8) | b[i + 3];
				if (marker == 0xE2 && len > 16 && i + 2 + len <= b.Length && b.AsSpan(i + 4, tag.Length).SequenceEqual(tag))
					chunks[b[i + 4 + 12]] = b.AsSpan(i + 4 + 14, len - 16).ToArray();
				i += 2 + len;
			}
			return chunks.Count == 0 ? null : chunks.Values.SelectMany(c => c).ToArray();
		}

		static byte[] PngIcc(byte[] b)
		{
			int i = 8;
			while (i + 8 <= b.Length)
			{
				int len = (b[i] << 24) | (b[i + 1] << 16) | (b[i + 2] << 8) | b[i + 3];
				var type = Encoding.ASCII.GetString(b, i + 4, 4);
				if (type == "IDAT" || type == "IEND")
					break;
				if (type == "iCCP")
				{
					int nameEnd = Array.IndexOf(b, (byte)0, i + 8);
					// After the name's NUL: compression method (0 = zlib), then the compressed profile
					using (var zlib = new ZLibStream(new MemoryStream(b, nameEnd + 2, i + 8 + len - (nameEnd + 2)), CompressionMode.Decompress))
					using (var profile = new MemoryStream())
					{
						zlib.CopyTo(profile);
						return profile.ToArray();
					}
				}
				i += 12 + len;
			}
			return null;
		}

		class KeepOpenTiffStream : TiffStream
		{
			public override void Close(object clientData) { }
		}

		/// <summary>Writes 8-bit RGB (RGBA when any pixel is not opaque) TIFF, with resolution in dpi and the ICC profile when given.</summary>
		public static void WriteTiff(Stream stream, SKBitmap bitmap, byte[] iccProfile, double? dpiX, double? dpiY)
		{
			var pixels = bitmap.GetPixelSpan();
			bool hasAlpha = false;
			for (int p = 3; p < pixels.Length && !hasAlpha; p += 4)
				hasAlpha = pixels[p] != 255;
			int samples = hasAlpha ? 4 : 3;
			using (var tif = Tiff.ClientOpen("image", "w", stream, new KeepOpenTiffStream()))
			{
				tif.SetField(TiffTag.IMAGEWIDTH, bitmap.Width);
				tif.SetField(TiffTag.IMAGELENGTH, bitmap.Height);
				tif.SetField(TiffTag.SAMPLESPERPIXEL, samples);
				tif.SetField(TiffTag.BITSPERSAMPLE, 8);
				tif.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
				tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
				tif.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);
				tif.SetField(TiffTag.COMPRESSION, Compression.LZW);
				tif.SetField(TiffTag.ROWSPERSTRIP, tif.DefaultStripSize(0));
				if (hasAlpha)
					tif.SetField(TiffTag.EXTRASAMPLES, 1, new short[] { (short)ExtraSample.UNASSALPHA });
				if (dpiX.HasValue && dpiY.HasValue)
				{
					tif.SetField(TiffTag.XRESOLUTION, dpiX.Value);
					tif.SetField(TiffTag.YRESOLUTION, dpiY.Value);
					tif.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
				}
				if (iccProfile != null)
					tif.SetField(TiffTag.ICCPROFILE, iccProfile.Length, iccProfile);
				var row = new byte[bitmap.Width * samples];
				for (int y = 0; y < bitmap.Height; y++)
				{
					var src = pixels.Slice(y * bitmap.RowBytes, bitmap.Width * 4);
					for (int x = 0; x < bitmap.Width; x++)
						src.Slice(x * 4, samples).CopyTo(row.AsSpan(x * samples));
					tif.WriteScanline(row, y);
				}
				tif.WriteDirectory();
			}
		}
	}
}
