// Stand-in for Eto.Mac.Drawing.GraphicsHandler: an Eto Graphics drawing through a SkiaSharp
// SKCanvas on the pixels of a bitmap's NSImage (72 dpi: one point is one pixel). The clip is kept
// in device space so SetClip replaces it; with PixelOffsetMode.None strokes are offset by half a
// pixel so lines on whole coordinates are crisp.
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Eto.Drawing;
using SkiaSharp;

namespace Eto.Mac.Drawing
{
	public class GraphicsHandler : DrawingWidgetHandler, Graphics.IHandler, IControlObjectSource, IDisposable
	{
		NSBitmapImageRep rep;
		SKCanvas canvas;
		SKPath clip;
		readonly Stack<SKMatrix> savedTransforms = new Stack<SKMatrix>();

		public object ControlObject => canvas;

		public void CreateFromImage(Bitmap image)
		{
			rep = ((NSImage)image.ControlObject).BitmapRep;
			canvas = new SKCanvas(rep.Bitmap);
			ApplyClip(null);
		}

		public bool AntiAlias { get; set; } = true;
		public ImageInterpolation ImageInterpolation { get; set; }
		public PixelOffsetMode PixelOffsetMode { get; set; }
		public float PointsPerPixel => 1f;
		public bool IsRetained => false;

		// Paints

		internal static SKColor ToSK(Color c) => new SKColor((byte)c.Rb, (byte)c.Gb, (byte)c.Bb, (byte)c.Ab);

		/// <summary>
		/// Only solid brushes paint in this stub; Eto's Mac platform also fills with linear
		/// gradient, radial gradient and texture brushes, which throw NotSupportedException here.
		/// </summary>
		static SKColor ColorOf(Brush brush) => brush is SolidBrush solid ? ToSK(solid.Color) : throw new NotSupportedException("Only solid brushes are supported");

		SKPaint FillPaint(Brush brush) => new SKPaint { Style = SKPaintStyle.Fill, Color = ColorOf(brush), IsAntialias = AntiAlias };

		internal static SKPaint StrokePaint(Pen pen, bool antiAlias)
		{
			var data = (PenData)pen.ControlObject;
			var paint = new SKPaint
			{
				Style = SKPaintStyle.Stroke,
				Color = ColorOf(data.Brush),
				StrokeWidth = data.Thickness,
				StrokeMiter = data.MiterLimit,
				IsAntialias = antiAlias,
				StrokeCap = data.LineCap == PenLineCap.Round ? SKStrokeCap.Round : data.LineCap == PenLineCap.Butt ? SKStrokeCap.Butt : SKStrokeCap.Square,
				StrokeJoin = data.LineJoin == PenLineJoin.Round ? SKStrokeJoin.Round : data.LineJoin == PenLineJoin.Bevel ? SKStrokeJoin.Bevel : SKStrokeJoin.Miter
			};
			var dash = data.DashStyle;
			if (dash != null && !dash.IsSolid)
			{
				var intervals = dash.Dashes.Select(d => d * Math.Max(data.Thickness, 1f)).ToList();
				if (intervals.Count % 2 == 1)
					intervals.AddRange(intervals.ToArray());
				paint.PathEffect = SKPathEffect.CreateDash(intervals.ToArray(), dash.Offset * Math.Max(data.Thickness, 1f));
			}
			return paint;
		}

		void Stroke(Pen pen, Action<SKPaint> draw)
		{
			using (var paint = StrokePaint(pen, AntiAlias))
			{
				int count = canvas.Save();
				if (PixelOffsetMode == PixelOffsetMode.None)
					canvas.Translate(0.5f, 0.5f);
				draw(paint);
				canvas.RestoreToCount(count);
			}
		}

		void Fill(Brush brush, Action<SKPaint> draw)
		{
			using (var paint = FillPaint(brush))
				draw(paint);
		}

		static SKPath Polyline(IEnumerable<PointF> points, bool close)
		{
			var path = new SKPath();
			path.AddPoly(points.Select(p => new SKPoint(p.X, p.Y)).ToArray(), close);
			return path;
		}

		static SKPath PathOf(IGraphicsPath path) => (SKPath)path.ControlObject;

		// Shapes

		public void DrawLine(Pen pen, float startx, float starty, float endx, float endy) => Stroke(pen, p => canvas.DrawLine(startx, starty, endx, endy, p));

		public void DrawLines(Pen pen, IEnumerable<PointF> points)
		{
			using (var path = Polyline(points, false))
				Stroke(pen, p => canvas.DrawPath(path, p));
		}

		public void DrawPolygon(Pen pen, IEnumerable<PointF> points)
		{
			using (var path = Polyline(points, true))
				Stroke(pen, p => canvas.DrawPath(path, p));
		}

		public void DrawRectangle(Pen pen, float x, float y, float width, float height) => Stroke(pen, p => canvas.DrawRect(x, y, width, height, p));

		public void FillRectangle(Brush brush, float x, float y, float width, float height) => Fill(brush, p => canvas.DrawRect(x, y, width, height, p));

		public void DrawEllipse(Pen pen, float x, float y, float width, float height) => Stroke(pen, p => canvas.DrawOval(SKRect.Create(x, y, width, height), p));

		public void FillEllipse(Brush brush, float x, float y, float width, float height) => Fill(brush, p => canvas.DrawOval(SKRect.Create(x, y, width, height), p));

		public void DrawArc(Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle) =>
			Stroke(pen, p => canvas.DrawArc(SKRect.Create(x, y, width, height), startAngle, sweepAngle, false, p));

		public void FillPie(Brush brush, float x, float y, float width, float height, float startAngle, float sweepAngle) =>
			Fill(brush, p => canvas.DrawArc(SKRect.Create(x, y, width, height), startAngle, sweepAngle, true, p));

		public void FillPath(Brush brush, IGraphicsPath path) => Fill(brush, p => canvas.DrawPath(PathOf(path), p));

		public void DrawPath(Pen pen, IGraphicsPath path) => Stroke(pen, p => canvas.DrawPath(PathOf(path), p));

		// Images

		internal static SKSamplingOptions Sampling(ImageInterpolation interpolation, float sourceWidth, float destWidth)
		{
			switch (interpolation)
			{
				case ImageInterpolation.None:   return new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None);
				case ImageInterpolation.Low:    return new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None);
				case ImageInterpolation.Medium: return new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Nearest);
				default:
					return destWidth < sourceWidth ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKCubicResampler.Mitchell);
			}
		}

		public void DrawImage(Image image, float x, float y) => DrawImage(image, x, y, image.Width, image.Height);

		public void DrawImage(Image image, float x, float y, float width, float height) =>
			DrawImage(image, new RectangleF(0, 0, image.Width, image.Height), new RectangleF(x, y, width, height));

		public void DrawImage(Image image, RectangleF source, RectangleF destination)
		{
			var bitmap = ((NSImage)image.ControlObject).BitmapRep.Bitmap;
			var scale = canvas.TotalMatrix.MapVector(destination.Width, 0).Length;
			using (var skImage = SKImage.FromBitmap(bitmap))
				canvas.DrawImage(skImage, SKRect.Create(source.X, source.Y, source.Width, source.Height),
					SKRect.Create(destination.X, destination.Y, destination.Width, destination.Height), Sampling(ImageInterpolation, source.Width, scale));
		}

		// Text

		public void DrawText(Font font, Brush brush, float x, float y, string text)
		{
			// The font's decoration is never drawn here, so underlined or struck-out fonts draw as
			// plain text, unlike Eto's Mac platform, which draws the underline and strikethrough.
			var skFont = (SKFont)font.ControlObject;
			using (var paint = FillPaint(brush))
			{
				var lines = (text ?? "").Split('\n');
				for (int i = 0; i < lines.Length; i++)
					canvas.DrawText(lines[i].TrimEnd('\r'), x, y - skFont.Metrics.Ascent + i * skFont.Spacing, SKTextAlign.Left, skFont, paint);
			}
		}

		/// <summary>
		/// Only the font, brush and text of the formatted text are used; its wrap, trimming,
		/// alignment and maximum size are ignored here, unlike Eto, which lays the text out with
		/// them.
		/// </summary>
		public void DrawText(FormattedText formattedText, PointF location) =>
			DrawText(formattedText.Font, formattedText.ForegroundBrush, location.X, location.Y, formattedText.Text);

		public SizeF MeasureString(Font font, string text) => FontHandler.Measure((SKFont)font.ControlObject, text);

		// Transforms

		public void TranslateTransform(float offsetX, float offsetY) => canvas.Translate(offsetX, offsetY);

		public void RotateTransform(float angle) => canvas.RotateDegrees(angle);

		public void ScaleTransform(float scaleX, float scaleY) => canvas.Scale(scaleX, scaleY);

		public void MultiplyTransform(IMatrix matrix) => canvas.Concat(MatrixHandler.ToSK(matrix));

		public void SaveTransform() => savedTransforms.Push(canvas.TotalMatrix);

		public void RestoreTransform() => canvas.SetMatrix(savedTransforms.Pop());

		public IMatrix CurrentTransform => new MatrixHandler(canvas.TotalMatrix);

		// Clip (kept in device space)

		void ApplyClip(SKPath deviceClip)
		{
			clip = deviceClip;
			var matrix = canvas.TotalMatrix;
			canvas.RestoreToCount(1);
			canvas.Save();
			if (clip != null)
				canvas.ClipPath(clip, SKClipOperation.Intersect, false);
			canvas.SetMatrix(matrix);
		}

		SKPath ToDevice(SKPath path)
		{
			var device = new SKPath(path);
			device.Transform(canvas.TotalMatrix);
			return device;
		}

		public void SetClip(RectangleF rectangle)
		{
			using (var path = new SKPath())
			{
				path.AddRect(SKRect.Create(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height));
				ApplyClip(ToDevice(path));
			}
		}

		public void SetClip(IGraphicsPath path) => ApplyClip(ToDevice(PathOf(path)));

		public void ResetClip() => ApplyClip(null);

		/// <summary>The clip's bounds (the whole bitmap when there is none), in the current transform's coordinates.</summary>
		public RectangleF ClipBounds
		{
			get
			{
				var device = clip?.Bounds ?? SKRect.Create(rep.Bitmap.Width, rep.Bitmap.Height);
				var bounds = canvas.TotalMatrix.TryInvert(out var inverse) ? inverse.MapRect(device) : device;
				return new RectangleF(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
			}
		}

		public void Clear(SolidBrush brush) => canvas.Clear(brush != null ? ToSK(brush.Color) : SKColors.Transparent);

		public void Flush()
		{
			canvas?.Flush();
			rep?.Bitmap.NotifyPixelsChanged();
		}

		public void Dispose()
		{
			Flush();
			canvas?.Dispose();
			canvas = null;
		}
	}
}
