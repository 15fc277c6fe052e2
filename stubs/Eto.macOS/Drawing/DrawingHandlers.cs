// Stand-in for Eto.Mac's drawing handler registration: registers the Skia-backed drawing handlers
// of this folder with a platform (through the generic Add<T>, which Eto's Find<T> needs).
using System;
using Eto.Drawing;

namespace Eto.Mac.Drawing
{
	public static class DrawingHandlers
	{
		public static void AddTo(Eto.Platform platform)
		{
			platform.Add<Bitmap.IHandler>(() => new BitmapHandler());
			platform.Add<Graphics.IHandler>(() => new GraphicsHandler());
			platform.Add<Font.IHandler>(() => new FontHandler());
			platform.Add<FontFamily.IHandler>(() => new FontFamilyHandler());
			platform.Add<Pen.IHandler>(() => new PenHandler());
			platform.Add<SolidBrush.IHandler>(() => new SolidBrushHandler());
			platform.Add<Matrix.IHandler>(() => new MatrixHandler());
			platform.Add<GraphicsPath.IHandler>(() => new GraphicsPathHandler());
		}
	}

	/// <summary>Widget.IHandler plumbing shared by the drawing handlers.</summary>
	public abstract class DrawingWidgetHandler : Widget.IHandler
	{
		public string ID { get; set; }
		public Widget Widget { get; set; }
		public virtual IntPtr NativeHandle => IntPtr.Zero;
		public virtual void Initialize() { }
		public void HandleEvent(string id, bool defaultEvent = false) { }
		public void UnhandleEvent(string id) { }
	}
}
