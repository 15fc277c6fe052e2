// Stand-in for Eto's Mac platform (Eto.Platforms.macOS = "Eto.Mac.Platform, Eto.macOS"): a headless
// platform. Every Eto handler interface gets a property-bag handler; the handlers whose behaviour
// matters get their own parts; the drawing handlers (Eto.Mac.Drawing) draw real pixels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Eto.Drawing;
using Eto.Forms;

namespace Eto.Mac
{
    public class Platform : Eto.Platform
    {
        static readonly Dictionary<Type, Func<HandlerPart>> parts = new Dictionary<Type, Func<HandlerPart>>
        {
            { typeof(Application.IHandler), () => new ApplicationPart() },
            { typeof(Form.IHandler), () => new WindowPart() },
            { typeof(Dialog.IHandler), () => new WindowPart() },
            { typeof(UITimer.IHandler), () => new TimerPart() },
            { typeof(MessageBox.IHandler), () => new MessageBoxPart() },
            { typeof(OpenFileDialog.IHandler), () => new FileDialogPart() },
            { typeof(SaveFileDialog.IHandler), () => new FileDialogPart() },
            { typeof(SelectFolderDialog.IHandler), () => new FileDialogPart() },
            { typeof(PrintDialog.IHandler), () => new PrintDialogPart() },
            { typeof(PrintDocument.IHandler), () => new PrintDocumentPart() },
        };

        // Handler interfaces Eto looks up without a [Handler] attribute on a widget.
        static readonly Type[] unattributed =
        {
            typeof(EtoEnvironment.IHandler), typeof(DataFormats.IHandler), typeof(FixedMaskedTextProvider.IHandler),
            typeof(Eto.Forms.Screen.IScreensHandler), typeof(Window.IWindowHandler), typeof(Color.IHandler), typeof(Fonts.IHandler),
            typeof(Pen.IHandler), typeof(SolidBrush.IHandler), typeof(LinearGradientBrush.IHandler), typeof(RadialGradientBrush.IHandler),
            typeof(TextureBrush.IHandler), typeof(Matrix.IHandler), typeof(GraphicsPath.IHandler),
        };

        public override string ID => "macos";

        public override bool IsMac => true;

        public Platform()
        {
            var interfaces = typeof(Eto.Platform).Assembly.GetTypes()
                .SelectMany(t => t.GetCustomAttributes<HandlerAttribute>(false).Select(a => a.Type))
                .Concat(unattributed).Concat(parts.Keys).Where(t => t.IsInterface).Distinct();
            var add = typeof(Platform).GetMethod(nameof(AddBag), BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var handler in interfaces)
            {
                parts.TryGetValue(handler, out var part);
                // Find<T>() casts the stored delegate to Func<T>, so each is added through the generic Add<T>.
                add.MakeGenericMethod(handler).Invoke(this, new object[] { part });
            }
            Add<PrintSettings.IHandler>(() => new PrintSettingsHandler());
            // Added last so that the real drawing handlers replace the bags.
            Eto.Mac.Drawing.DrawingHandlers.AddTo(this);
        }

        void AddBag<T>(Func<HandlerPart> part) where T : class
        {
            Add<T>(() => (T)HandlerBag.Create(typeof(T), part));
        }
    }
}
