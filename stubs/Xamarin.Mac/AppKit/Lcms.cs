// Stand-in helper behind Xamarin.Mac AppKit colour management (ColorSync): Debian's lcms2
// (liblcms2-2) converts pixels between ICC profiles and makes the built-in RGB profiles.
using System;
using System.Runtime.InteropServices;

namespace AppKit
{
	internal static class Lcms
	{
		const string Lib = "liblcms2.so.2";
		const uint TYPE_RGBA_8 = (4 << 16) | (1 << 7) | (3 << 3) | 1;
		const uint cmsFLAGS_COPY_ALPHA = 0x04000000;
		const uint cmsSigProfileDescriptionTag = 0x64657363; // 'desc'

		[StructLayout(LayoutKind.Sequential)]
		struct CIExyY { public double x, y, Y; }

		[StructLayout(LayoutKind.Sequential)]
		struct CIExyYTriple { public CIExyY Red, Green, Blue; }

		[DllImport(Lib)] static extern IntPtr cmsOpenProfileFromMem(byte[] mem, uint size);
		[DllImport(Lib)] static extern IntPtr cmsCreate_sRGBProfile();
		[DllImport(Lib)] static extern int cmsCloseProfile(IntPtr profile);
		[DllImport(Lib)] static extern IntPtr cmsCreateTransform(IntPtr input, uint inputFormat, IntPtr output, uint outputFormat, uint intent, uint flags);
		[DllImport(Lib)] static extern void cmsDoTransform(IntPtr transform, IntPtr input, IntPtr output, uint size);
		[DllImport(Lib)] static extern void cmsDeleteTransform(IntPtr transform);
		[DllImport(Lib)] static extern IntPtr cmsBuildGamma(IntPtr context, double gamma);
		[DllImport(Lib)] static extern void cmsFreeToneCurve(IntPtr curve);
		[DllImport(Lib)] static extern IntPtr cmsCreateRGBProfile(ref CIExyY whitePoint, ref CIExyYTriple primaries, IntPtr[] transferFunction);
		[DllImport(Lib)] static extern void cmsSetProfileVersion(IntPtr profile, double version);
		[DllImport(Lib)] static extern IntPtr cmsMLUalloc(IntPtr context, uint items);
		[DllImport(Lib, CharSet = CharSet.Ansi)] static extern int cmsMLUsetASCII(IntPtr mlu, string language, string country, string text);
		[DllImport(Lib)] static extern void cmsMLUfree(IntPtr mlu);
		[DllImport(Lib)] static extern int cmsWriteTag(IntPtr profile, uint signature, IntPtr data);
		[DllImport(Lib)] static extern int cmsSaveProfileToMem(IntPtr profile, byte[] mem, ref uint bytesNeeded);

		/// <summary>Lcms intent of a Cocoa rendering intent (Default is perceptual, as for images).</summary>
		static uint Intent(NSColorRenderingIntent intent)
		{
			switch (intent)
			{
				case NSColorRenderingIntent.RelativeColorimetric: return 1;
				case NSColorRenderingIntent.Saturation:           return 2;
				case NSColorRenderingIntent.AbsoluteColorimetric: return 3;
				default:                                          return 0;
			}
		}

		/// <summary>Converts RGBA8 pixels (alpha copied) from one profile (sRGB when null) to another.</summary>
		public static void Transform(IntPtr source, IntPtr destination, int pixelCount, byte[] sourceProfile, byte[] targetProfile, NSColorRenderingIntent intent)
		{
			var src = sourceProfile != null ? cmsOpenProfileFromMem(sourceProfile, (uint)sourceProfile.Length) : cmsCreate_sRGBProfile();
			var dst = cmsOpenProfileFromMem(targetProfile, (uint)targetProfile.Length);
			try
			{
				if (src == IntPtr.Zero || dst == IntPtr.Zero)
					throw new ArgumentException("Invalid ICC profile");
				var transform = cmsCreateTransform(src, TYPE_RGBA_8, dst, TYPE_RGBA_8, Intent(intent), cmsFLAGS_COPY_ALPHA);
				if (transform == IntPtr.Zero)
					throw new ArgumentException("No colour transform between these ICC profiles");
				cmsDoTransform(transform, source, destination, (uint)pixelCount);
				cmsDeleteTransform(transform);
			}
			finally
			{
				if (src != IntPtr.Zero) cmsCloseProfile(src);
				if (dst != IntPtr.Zero) cmsCloseProfile(dst);
			}
		}

		/// <summary>An ICC v2 RGB profile with D65 white, the given primaries, a pure gamma and a description.</summary>
		public static byte[] CreateRgbProfile(string description, double gamma, double rx, double ry, double gx, double gy, double bx, double by)
		{
			var white = new CIExyY { x = 0.3127, y = 0.3290, Y = 1 };
			var primaries = new CIExyYTriple
			{
				Red = new CIExyY { x = rx, y = ry, Y = 1 },
				Green = new CIExyY { x = gx, y = gy, Y = 1 },
				Blue = new CIExyY { x = bx, y = by, Y = 1 }
			};
			// Each channel gets a pure power curve, so a profile built here for sRGB lacks the
			// linear segment near black that the sRGB curve, and the macOS sRGB profile, have; the
			// darkest values differ.
			var curve = cmsBuildGamma(IntPtr.Zero, gamma);
			var profile = cmsCreateRGBProfile(ref white, ref primaries, new[] { curve, curve, curve });
			cmsFreeToneCurve(curve);
			try
			{
				cmsSetProfileVersion(profile, 2.1);
				var mlu = cmsMLUalloc(IntPtr.Zero, 1);
				cmsMLUsetASCII(mlu, "en", "US", description);
				cmsWriteTag(profile, cmsSigProfileDescriptionTag, mlu);
				cmsMLUfree(mlu);
				uint size = 0;
				cmsSaveProfileToMem(profile, null, ref size);
				var bytes = new byte[size];
				cmsSaveProfileToMem(profile, bytes, ref size);
				// Fixed creation date (2024-01-01), so the profile's bytes are the same in every run
				Array.Clear(bytes, 24, 12);
				bytes[24] = 2024 >> 8; bytes[25] = 2024 & 0xFF; bytes[27] = 1; bytes[29] = 1;
				return bytes;
			}
			finally
			{
				cmsCloseProfile(profile);
			}
		}
	}
}
