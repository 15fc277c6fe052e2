// Stand-in for Eto.Mac.MacConversions: the ToNS() conversion of an Eto image to its AppKit NSImage
// (the Xamarin.Mac stand-in's NSImage behind BitmapHandler).
using System;
using AppKit;
using CoreGraphics;
using Eto.Drawing;

namespace Eto.Mac
{
	public static class MacConversions
	{
		/// <summary>The image's NSImage; with a size, an NSImage of the same pixels whose longer side is that size in points.</summary>
		public static NSImage ToNS(this Image image, int? size = null)
		{
			var nsImage = image?.ControlObject as NSImage;
			if (nsImage == null || size == null)
				return nsImage;
			var scale = size.Value / Math.Max((double)nsImage.Size.Width, (double)nsImage.Size.Height);
			var sized = new NSImage(new CGSize((float)(nsImage.Size.Width * scale), (float)(nsImage.Size.Height * scale)));
			foreach (var rep in nsImage.Representations())
				sized.AddRepresentation(rep);
			return sized;
		}
	}
}
