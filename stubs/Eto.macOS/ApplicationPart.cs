// Stand-in for Eto's Mac platform: the Application handler (Eto.Mac's ApplicationHandler over
// NSApplication). Run runs the UI loop until Quit or until the main form is closed.
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Eto.Forms;

namespace Eto.Mac
{
    internal class ApplicationPart : HandlerPart
    {
        Application App => (Application)Widget;

        Application.ICallback AppCallback => (Application.ICallback)Callback;

        public Keys CommonModifier => Keys.Application;

        public Keys AlternateModifier => Keys.Alt;

        public bool QuitIsSupported => true;

        public bool IsActive => true;

        public void Initialize()
        {
            UiLoop.MainThread = Thread.CurrentThread;
        }

        public void Run()
        {
            UiLoop.AsUIThread(() =>
            {
                AppCallback.OnInitialized(App, EventArgs.Empty);
                return UiLoop.Run(() => UiLoop.QuitRequested || (App.MainForm?.Handler as HandlerBag)?.Part is WindowPart main && main.IsClosed, -1);
            });
            UiLoop.QuitRequested = false;
        }

        public void Quit()
        {
            var args = new CancelEventArgs();
            AppCallback.OnTerminating(App, args);
            if (args.Cancel)
                return;
            // As on a Mac, each open window is asked to close first; one that refuses stops the quit.
            foreach (var window in WindowPart.Open.AsEnumerable().Reverse().ToList())
            {
                window.Close();
                if (!window.IsClosed)
                    return;
            }
            UiLoop.QuitRequested = true;
            StandIn.Say("quit");
        }

        public void Open(string url) => StandIn.Say("open: " + url);

        public void Invoke(Action action) => UiLoop.Invoke(action);

        public void AsyncInvoke(Action action) => UiLoop.Post(action);

        public void RunIteration() => UiLoop.RunIteration();
    }
}
