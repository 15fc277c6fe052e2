// Stand-in for Eto.Mac.Drawing.PenHandler and SolidBrushHandler: shared handlers whose Create
// returns the pen's / brush's control object (its stored properties), read when drawing.
using Eto.Drawing;

namespace Eto.Mac.Drawing
{
	public class PenData
	{
		public Brush Brush;
		public float Thickness;
		public PenLineJoin LineJoin = PenLineJoin.Miter;
		public PenLineCap LineCap = PenLineCap.Square;
		public float MiterLimit = 10f;
		public DashStyle DashStyle = DashStyles.Solid;
	}

	public class PenHandler : Pen.IHandler
	{
		static PenData Data(Pen pen) => (PenData)pen.ControlObject;

		public object Create(Brush brush, float thickness) => new PenData { Brush = brush, Thickness = thickness };
		public Brush GetBrush(Pen widget) => Data(widget).Brush;
		public float GetThickness(Pen widget) => Data(widget).Thickness;
		public void SetThickness(Pen widget, float thickness) => Data(widget).Thickness = thickness;
		public PenLineJoin GetLineJoin(Pen widget) => Data(widget).LineJoin;
		public void SetLineJoin(Pen widget, PenLineJoin lineJoin) => Data(widget).LineJoin = lineJoin;
		public PenLineCap GetLineCap(Pen widget) => Data(widget).LineCap;
		public void SetLineCap(Pen widget, PenLineCap lineCap) => Data(widget).LineCap = lineCap;
		public float GetMiterLimit(Pen widget) => Data(widget).MiterLimit;
		public void SetMiterLimit(Pen widget, float miterLimit) => Data(widget).MiterLimit = miterLimit;
		public void SetDashStyle(Pen widget, DashStyle dashStyle) => Data(widget).DashStyle = dashStyle;
	}

	public class SolidBrushData
	{
		public Color Color;
	}

	public class SolidBrushHandler : SolidBrush.IHandler
	{
		public object Create(Color color) => new SolidBrushData { Color = color };
		public Color GetColor(SolidBrush widget) => ((SolidBrushData)widget.ControlObject).Color;
		public void SetColor(SolidBrush widget, Color color) => ((SolidBrushData)widget.ControlObject).Color = color;
	}
}
