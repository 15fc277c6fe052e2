using AppKit;
using Eto;
using Eto.Drawing;
using Eto.Forms;
using Eto.Mac;
using Foundation;
using WelviMex.Common;
using WelviMex.Profiler;
using WelviMex.ProfilerBasic;
using static colymp.Tests.TestApp;

namespace colymp.Tests
{
    /// <summary>Jobs J9-J10: the calibration document through the File menu, recent files, closing and drag and drop.</summary>
    public class DocumentTests
    {
        static readonly string Docs = Directory.CreateDirectory(Path.Combine(Scratch, "docs")).FullName;

        static NSMutableDictionary PrintSettings(FormEtoProfiler form) => ((NSPrintInfo)form.Vm.PrintSettings.ControlObject).PrintSettings;

        static Type Page(FormEtoProfiler form) => Controls(form).OfType<ProfilerPanel>().Single().GetType();

        static bool Asked() => StandIn.Log.Any(l => l.Contains(WelviMex.Basic.Properties.Resources.Ask_NeedToSaveChanges));

        static void Step(FormEtoProfiler form, string title)
        {
            var label = Find<Label>(form, title);
            ((Control.ICallback)((ICallbackSource)label).Callback).OnMouseDown(label, new MouseEventArgs(MouseButtons.Primary, Keys.None, PointF.Empty));
            StandIn.Pump();
        }

        static DragEffects Drop(FormEtoProfiler form, string path)
        {
            var args = new DragEventArgs(form, new DataObject { Uris = new[] { new Uri(path) } }, DragEffects.All, PointF.Empty, Keys.None, MouseButtons.Primary, null);
            var callback = (Control.ICallback)((ICallbackSource)form).Callback;
            var effects = DragEffects.None;
            Application.Instance.AsyncInvoke(() =>
            {
                callback.OnDragEnter(form, args);
                effects = args.Effects;
                if (effects != DragEffects.None)
                    callback.OnDragDrop(form, args);
            });
            StandIn.Pump();
            return effects;
        }

        [Fact]
        public void FileMenu_SaveChangeReopen_RestoresDocument()
        {
            var form = OpenMainWindow();
            StandIn.Answer(DialogResult.Ok);
            Click(form, Resources.Btn_PanPrinter);
            PrintSettings(form)["ColympTest"] = new NSString("kept");
            form.Vm.Description = "round trip";
            Next(form);
            var path = Path.Combine(Docs, "a.pcf");
            StandIn.Answer(path);
            Menu(form, Resources.Menu_Save);
            Assert.True(File.Exists(path));
            Assert.Equal(path, form.Vm.FileName);
            Assert.False(form.Vm.HasChangedSinceNewOrLoad);

            form.Vm.Description = "changed";
            PrintSettings(form)["ColympTest"] = new NSString("changed");
            StandIn.Answer(DialogResult.No);
            Menu(form, Resources.Menu_New);
            Assert.Equal(PrintConfig.enmStatus.Start, form.Vm.Status);
            Assert.Equal(typeof(PanelPrinter), Page(form));

            StandIn.Reset();
            StandIn.Answer(path);
            Menu(form, Resources.Menu_Open);
            Assert.False(Asked());
            Assert.Equal("round trip", form.Vm.Description);
            Assert.Equal(PrintConfig.enmStatus.PrinterSettFin, form.Vm.Status);
            Assert.Equal(typeof(PanelFileName), Page(form));
            Assert.Equal("kept", (string)(NSString)PrintSettings(form)["ColympTest"]);
            Assert.False(form.Vm.HasChangedSinceNewOrLoad);
            form.Close();
        }
    }
}
