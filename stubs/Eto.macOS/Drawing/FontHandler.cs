// Stand-in for Eto.Mac.Drawing.FontHandler and FontFamilyHandler: fonts are SkiaSharp SKFonts,
// family names resolved through fontconfig (SkiaSharp's default typeface when not found).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eto.Drawing;
using SkiaSharp;

namespace Eto.Mac.Drawing
{
	public class FontFamilyHandler : DrawingWidgetHandler, FontFamily.IHandler, IControlObjectSource
	{
		SKTypeface typeface;

		public string Name { get; private set; }
		public string LocalizedName => Name;
		/// <summary>
		/// This stub always lists no typefaces for a family, unlike Eto's Mac platform, which lists
		/// the faces installed for that family.
		/// </summary>
		public IEnumerable<FontTypeface> Typefaces => Enumerable.Empty<FontTypeface>();
		public object ControlObject => typeface;

		public void Create(string familyName)
		{
			Name = familyName;
			typeface = SKTypeface.FromFamilyName(familyName) ?? SKTypeface.Default;
		}

		public void CreateFromFiles(IEnumerable<string> fileNames)
		{
			typeface = SKTypeface.FromFile(fileNames.First());
			Name = typeface.FamilyName;
		}

		public void CreateFromStreams(IEnumerable<Stream> streams)
		{
			typeface = SKTypeface.FromStream(streams.First());
			Name = typeface.FamilyName;
		}
	}

	public class FontHandler : DrawingWidgetHandler, Font.IHandler, IControlObjectSource
	{
		SKFont font;

		public object ControlObject => font;
		public float Size { get; private set; }
		public FontStyle FontStyle { get; private set; }
		public FontDecoration FontDecoration { get; private set; }
		public FontFamily Family { get; private set; }
		/// <summary>
		/// This stub always gives null, unlike Eto's Mac platform, which gives the typeface the
		/// font was made from.
		/// </summary>
		public FontTypeface Typeface => null;
		public string FamilyName => Family?.Name ?? font.Typeface.FamilyName;

		void Create(string familyName, float size, FontStyle style, FontDecoration decoration)
		{
			Size = size;
			FontStyle = style;
			FontDecoration = decoration;
			var skStyle = new SKFontStyle((style & FontStyle.Bold) != 0 ? SKFontStyleWeight.Bold : SKFontStyleWeight.Normal, SKFontStyleWidth.Normal,
				(style & FontStyle.Italic) != 0 ? SKFontStyleSlant.Italic : SKFontStyleSlant.Upright);
			font = new SKFont(SKTypeface.FromFamilyName(familyName, skStyle) ?? SKTypeface.Default, size);
		}

		public void Create(FontFamily family, float size, FontStyle style, FontDecoration decoration)
		{
			Family = family;
			Create(family.Name, size, style, decoration);
		}

		/// <summary>System fonts are the default typeface, 13 pt unless sized (bold for the bold system font).</summary>
		public void Create(SystemFont systemFont, float? size, FontDecoration decoration) =>
			Create(SKTypeface.Default.FamilyName, size ?? 13f, systemFont == SystemFont.Bold ? FontStyle.Bold : FontStyle.None, decoration);

		public void Create(FontTypeface typeface, float size, FontDecoration decoration)
		{
			Family = typeface.Family;
			Create(typeface.Family.Name, size, typeface.FontStyle, decoration);
		}

		internal SKFont SKFont => font;

		public SizeF MeasureString(string text) => Measure(font, text);

		internal static SizeF Measure(SKFont font, string text)
		{
			var lines = (text ?? "").Split('\n');
			return new SizeF(lines.Max(line => font.MeasureText(line)), lines.Length * font.Spacing);
		}

		SKFontMetrics Metrics => font.Metrics;
		public float XHeight => Metrics.XHeight;
		public float Ascent => -Metrics.Ascent;
		public float Descent => Metrics.Descent;
		public float LineHeight => font.Spacing;
		public float Leading => Metrics.Leading;
		public float Baseline => -Metrics.Ascent;
		public float UnderlinePosition => Metrics.UnderlinePosition ?? Metrics.Descent / 2;
		public float UnderlineThickness => Metrics.UnderlineThickness ?? 1f;
	}
}
