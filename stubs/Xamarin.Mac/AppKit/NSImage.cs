// Stand-in for Xamarin.Mac AppKit.NSImage, NSImageRep and NSGraphicsContext: an image is a list of
// representations; its bitmap representation holds the pixels (SkiaSharp).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSImageRep : NSObject
	{
		public virtual CGSize Size { get; set; }
	}

	public class NSGraphicsContext : NSObject
	{
	}

	public class NSImage : NSObject
	{
		readonly List<NSImageRep> representations = new List<NSImageRep>();

		public NSImage(CGSize size) { Size = size; }

		/// <summary>Stand-in extra: decodes JPEG, PNG or TIFF; an embedded ICC profile becomes the rep's colour space.</summary>
		public static NSImage FromStream(Stream stream)
		{
			var bytes = new MemoryStream();
			stream.CopyTo(bytes);
			var bitmap = ImageCodec.Decode(bytes.ToArray(), out var icc);
			var rep = new NSBitmapImageRep(bitmap, icc != null ? new NSColorSpace(NSData.FromArray(icc)) : null);
			var image = new NSImage(rep.Size);
			image.AddRepresentation(rep);
			return image;
		}

		public CGSize Size { get; set; }

		/// <summary>Stand-in extra: the first bitmap representation.</summary>
		public NSBitmapImageRep BitmapRep => representations.OfType<NSBitmapImageRep>().FirstOrDefault();

		public void AddRepresentation(NSImageRep imageRep) => representations.Add(imageRep);

		public NSImageRep[] Representations() => representations.ToArray();

		public NSImageRep BestRepresentationForDevice(NSDictionary deviceDescription) => BitmapRep ?? representations.FirstOrDefault();

		public NSImageRep BestRepresentation(CGRect rect, NSGraphicsContext referenceContext, NSDictionary hints) => BestRepresentationForDevice(hints);

		/// <summary>The bitmap's pixels (shared, not copied) with its colour space.</summary>
		public CGImage CGImage
		{
			get
			{
				var rep = BitmapRep;
				return rep == null ? null : new CGImage(rep.Bitmap, new CGColorSpace(rep.ColorSpace?.IccBytes));
			}
		}
	}
}
