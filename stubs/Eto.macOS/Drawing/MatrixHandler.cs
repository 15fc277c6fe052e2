// Stand-in for Eto.Mac.Drawing.MatrixHandler: an affine matrix (SkiaSharp SKMatrix) with Eto's
// semantics (Rotate/Translate/Scale/Skew are prepended; Elements = xx, yx, xy, yy, x0, y0).
using System;
using Eto.Drawing;
using SkiaSharp;

namespace Eto.Mac.Drawing
{
	public class MatrixHandler : Matrix.IHandler
	{
		SKMatrix m = SKMatrix.Identity;

		public MatrixHandler() { }

		public MatrixHandler(SKMatrix matrix) { m = matrix; }

		public SKMatrix Control => m;

		public object ControlObject => m;

		internal static SKMatrix ToSK(IMatrix matrix) => matrix.ControlObject is SKMatrix sk ? sk :
			new SKMatrix(matrix.Xx, matrix.Xy, matrix.X0, matrix.Yx, matrix.Yy, matrix.Y0, 0, 0, 1);

		public void Create() => m = SKMatrix.Identity;

		public void Create(float xx, float yx, float xy, float yy, float x0, float y0) => m = new SKMatrix(xx, xy, x0, yx, yy, y0, 0, 0, 1);

		public float[] Elements => new[] { m.ScaleX, m.SkewY, m.SkewX, m.ScaleY, m.TransX, m.TransY };
		public float Xx { get => m.ScaleX; set => m.ScaleX = value; }
		public float Yx { get => m.SkewY; set => m.SkewY = value; }
		public float Xy { get => m.SkewX; set => m.SkewX = value; }
		public float Yy { get => m.ScaleY; set => m.ScaleY = value; }
		public float X0 { get => m.TransX; set => m.TransX = value; }
		public float Y0 { get => m.TransY; set => m.TransY = value; }

		void PrependSK(SKMatrix other) => m = m.PreConcat(other);

		public void Rotate(float angle) => PrependSK(SKMatrix.CreateRotationDegrees(angle));
		public void RotateAt(float angle, float centerX, float centerY) => PrependSK(SKMatrix.CreateRotationDegrees(angle, centerX, centerY));
		public void Translate(float offsetX, float offsetY) => PrependSK(SKMatrix.CreateTranslation(offsetX, offsetY));
		public void Scale(float scaleX, float scaleY) => PrependSK(SKMatrix.CreateScale(scaleX, scaleY));
		public void ScaleAt(float scaleX, float scaleY, float centerX, float centerY) => PrependSK(SKMatrix.CreateScale(scaleX, scaleY, centerX, centerY));
		public void Skew(float skewX, float skewY) => PrependSK(SKMatrix.CreateSkew((float)Math.Tan(skewX * Math.PI / 180), (float)Math.Tan(skewY * Math.PI / 180)));
		public void Append(IMatrix matrix) => m = m.PostConcat(ToSK(matrix));
		public void Prepend(IMatrix matrix) => PrependSK(ToSK(matrix));
		public void Invert() => m = m.Invert();

		public PointF TransformPoint(Point point) => TransformPoint((PointF)point);

		public PointF TransformPoint(PointF point)
		{
			var p = m.MapPoint(point.X, point.Y);
			return new PointF(p.X, p.Y);
		}

		public IMatrix Clone() => new MatrixHandler(m);

		public void Dispose() { }
	}
}
