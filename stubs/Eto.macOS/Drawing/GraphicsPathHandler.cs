// Stand-in for Eto.Mac.Drawing.GraphicsPathHandler: an Eto graphics path as a SkiaSharp SKPath
// (Eto's FillPolygon goes through a path). Lines and curves connect to the open figure.
using System.Collections.Generic;
using System.Linq;
using Eto.Drawing;
using SkiaSharp;

namespace Eto.Mac.Drawing
{
	public class GraphicsPathHandler : GraphicsPath.IHandler
	{
		SKPath path = new SKPath();
		bool startFigure = true;

		public object ControlObject => path;

		/// <summary>Continues the open figure with a line to the point, or starts a new figure there.</summary>
		void ConnectTo(float x, float y)
		{
			if (startFigure || path.IsEmpty)
				path.MoveTo(x, y);
			else
				path.LineTo(x, y);
			startFigure = false;
		}

		public void AddLine(float startX, float startY, float endX, float endY)
		{
			ConnectTo(startX, startY);
			path.LineTo(endX, endY);
		}

		public void AddLines(IEnumerable<PointF> points)
		{
			foreach (var p in points)
				ConnectTo(p.X, p.Y);
		}

		public void LineTo(float x, float y) => ConnectTo(x, y);

		public void MoveTo(float x, float y)
		{
			path.MoveTo(x, y);
			startFigure = false;
		}

		public void AddArc(float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			path.ArcTo(SKRect.Create(x, y, width, height), startAngle, sweepAngle, startFigure || path.IsEmpty);
			startFigure = false;
		}

		public void AddBezier(PointF start, PointF control1, PointF control2, PointF end)
		{
			ConnectTo(start.X, start.Y);
			path.CubicTo(control1.X, control1.Y, control2.X, control2.Y, end.X, end.Y);
		}

		/// <summary>A cardinal spline through the points, as cubic Béziers.</summary>
		public void AddCurve(IEnumerable<PointF> points, float tension = 0.5f)
		{
			var p = points.ToArray();
			if (p.Length == 0)
				return;
			ConnectTo(p[0].X, p[0].Y);
			for (int i = 0; i < p.Length - 1; i++)
			{
				var prev = p[i == 0 ? 0 : i - 1];
				var next = p[i + 2 < p.Length ? i + 2 : p.Length - 1];
				var c1 = p[i] + (p[i + 1] - prev) * (tension / 3);
				var c2 = p[i + 1] - (next - p[i]) * (tension / 3);
				path.CubicTo(c1.X, c1.Y, c2.X, c2.Y, p[i + 1].X, p[i + 1].Y);
			}
		}

		public void AddEllipse(float x, float y, float width, float height)
		{
			path.AddOval(SKRect.Create(x, y, width, height));
			startFigure = true;
		}

		public void AddRectangle(float x, float y, float width, float height)
		{
			path.AddRect(SKRect.Create(x, y, width, height));
			startFigure = true;
		}

		public void AddPath(IGraphicsPath path, bool connect = false)
		{
			this.path.AddPath((SKPath)path.ControlObject, connect && !startFigure ? SKPathAddMode.Extend : SKPathAddMode.Append);
			startFigure = false;
		}

		public void Transform(IMatrix matrix) => path.Transform(MatrixHandler.ToSK(matrix));

		public void StartFigure() => startFigure = true;

		public void CloseFigure()
		{
			path.Close();
			startFigure = true;
		}

		public IGraphicsPath Clone() => new GraphicsPathHandler { path = new SKPath(path), startFigure = startFigure };

		public bool FillContains(PointF point) => path.Contains(point.X, point.Y);

		public bool StrokeContains(Pen pen, PointF point)
		{
			using (var paint = GraphicsHandler.StrokePaint(pen, true))
			using (var outline = paint.GetFillPath(path))
				return outline.Contains(point.X, point.Y);
		}

		public RectangleF Bounds
		{
			get
			{
				var b = path.TightBounds;
				return new RectangleF(b.Left, b.Top, b.Width, b.Height);
			}
		}

		public FillMode FillMode
		{
			get => path.FillType == SKPathFillType.EvenOdd ? FillMode.Alternate : FillMode.Winding;
			set => path.FillType = value == FillMode.Alternate ? SKPathFillType.EvenOdd : SKPathFillType.Winding;
		}

		public bool IsEmpty => path.IsEmpty;

		public PointF CurrentPoint => new PointF(path.LastPoint.X, path.LastPoint.Y);

		public void Dispose() => path.Dispose();
	}
}
