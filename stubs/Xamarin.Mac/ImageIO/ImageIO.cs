// Stand-in for Xamarin.Mac ImageIO: CGImageDestination writes a TIFF (BitMiracle.LibTiff.NET) with
// the dpi from CGImageProperties (XResolution/YResolution, unit inch) and the image's ICC profile.
using System;
using System.Collections.Generic;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;

namespace ImageIO
{
	public class CGImageProperties
	{
		public float? DPIWidthF { get; set; }
		public float? DPIHeightF { get; set; }

		public NSDictionary Dictionary
		{
			get
			{
				var dict = new NSMutableDictionary();
				if (DPIWidthF.HasValue) dict["DPIWidth"] = new NSNumber(DPIWidthF.Value);
				if (DPIHeightF.HasValue) dict["DPIHeight"] = new NSNumber(DPIHeightF.Value);
				return dict;
			}
		}
	}

	public class CGImageDestination : IDisposable
	{
		readonly string path;
		CGImage image;
		NSDictionary properties;

		CGImageDestination(string path) { this.path = path; }

		/// <summary>Only TIFF ("public.tiff") with one image is supported.</summary>
		public static CGImageDestination Create(NSUrl url, string typeIdentifier, int imageCount)
		{
			if (typeIdentifier != "public.tiff" || imageCount != 1 || !url.IsFileUrl)
				return null;
			return new CGImageDestination(url.Path);
		}

		public void AddImage(CGImage image, NSDictionary properties = null)
		{
			this.image = image;
			this.properties = properties;
		}

		/// <summary>
		/// ImageIO's finalize reports failure as false; this stub returns true, and a failed write
		/// throws instead.
		/// </summary>
		public bool Close()
		{
			var dpiX = (properties?.Items.GetValueOrDefault("DPIWidth") as NSNumber)?.Value;
			var dpiY = (properties?.Items.GetValueOrDefault("DPIHeight") as NSNumber)?.Value;
			using (var file = File.Create(path))
				ImageCodec.WriteTiff(file, image.Bitmap, image.ColorSpace?.IccData, dpiX, dpiY);
			return true;
		}

		public void Dispose() { }
	}
}
