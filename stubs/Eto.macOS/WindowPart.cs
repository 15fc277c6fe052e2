// Stand-in for Eto's Mac platform: the Form and Dialog handlers (Eto.Mac's FormHandler and
// DialogHandler over NSWindow) and the screen. Showing a window prints its title and its visible
// controls; events follow a Mac: LoadComplete, Shown (controls, then the window), Closing, Closed.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Eto.Forms;

namespace Eto.Mac
{
    internal class WindowPart : HandlerPart
    {
        /// <summary>The windows shown and not yet closed, oldest first.</summary>
        internal static readonly List<WindowPart> Open = new List<WindowPart>();

        TaskCompletionSource<bool> modal;

        internal bool IsShown { get; private set; }

        internal bool IsClosed { get; private set; }

        Window Window => (Window)Widget;

        public void Show()
        {
            if (!IsShown)
                Appear();
        }

        public void ShowModal()
        {
            Appear();
            if (IsClosed)
                return;
            ActAsUser();
            // An action that leaves the window open with nothing more to do ends by its close box.
            UiLoop.Run(() => IsClosed || (UiLoop.Idle && CloseByUser()), -1);
        }

        public Task ShowModalAsync()
        {
            modal = new TaskCompletionSource<bool>();
            Appear();
            if (IsClosed)
                return Task.CompletedTask;
            ActAsUser();
            return modal.Task;
        }

        // The user's part, right after Shown on the UI loop: a queued action acts inside the
        // window; else the window is closed by its close box.
        void ActAsUser()
        {
            var act = StandIn.Take(a => a is Action<Window>) as Action<Window>;
            UiLoop.Post(() =>
            {
                if (IsClosed)
                    return;
                if (act != null)
                    act(Window);
                else
                    CloseByUser();
            });
        }

        public void Close()
        {
            if (!IsShown)
                return;
            var args = new CancelEventArgs();
            ((Window.ICallback)Callback).OnClosing(Window, args);
            if (!args.Cancel)
                Gone();
        }

        // As with the window's close box; a window that refuses is closed anyway so nothing hangs.
        bool CloseByUser()
        {
            Close();
            if (IsShown)
                Gone();
            return true;
        }

        void Appear()
        {
            IsClosed = false;
            lock (Open)
                Open.Add(this);
            ((Window.ICallback)Callback).OnLoadComplete(Window, EventArgs.Empty);
            ScreenPrinter.Print(Window);
            RaiseShown(Window.Content);
            IsShown = true;
            ((Control.ICallback)Callback).OnShown(Window, EventArgs.Empty);
        }

        void Gone()
        {
            IsShown = false;
            IsClosed = true;
            lock (Open)
                Open.Remove(this);
            ((Window.ICallback)Callback).OnClosed(Window, EventArgs.Empty);
            modal?.TrySetResult(true);
        }

        static void RaiseShown(Control control)
        {
            if (control == null || !control.Visible)
                return;
            ((Control.ICallback)((ICallbackSource)control).Callback).OnShown(control, EventArgs.Empty);
            if (control is Eto.Forms.Container container)
                foreach (var child in container.Controls.ToList())
                    RaiseShown(child);
        }

        /// <summary>A control loaded into a window already on screen (e.g. a swapped Panel.Content) is shown.</summary>
        internal static void LoadedIntoShownWindow(Control control)
        {
            if (!(control is Window) && control.Visible && (control.ParentWindow?.Handler as HandlerBag)?.Part is WindowPart window && window.IsShown)
                ((Control.ICallback)((ICallbackSource)control).Callback).OnShown(control, EventArgs.Empty);
        }
    }

    /// <summary>The screen: what a shown window displays, one line a control, indented by nesting.</summary>
    internal static class ScreenPrinter
    {
        internal static void Print(Window window)
        {
            StandIn.Say($"window \"{window.Title}\" ({window.GetType().Name})");
            if (window.Menu != null)
                PrintMenu(window.Menu, "  ");
            PrintControl(window.Content, "  ");
            if (window is Dialog dialog)
                foreach (var button in dialog.NegativeButtons.Concat(dialog.PositiveButtons))
                    PrintControl(button, "  ");
        }

        static void PrintMenu(MenuBar bar, string indent)
        {
            // On a Mac the application menu holds About, the application items and Quit.
            var application = new[] { bar.AboutItem }.Concat(bar.ApplicationMenu.Items).Concat(new[] { bar.QuitItem }).Where(i => i != null).ToList();
            var title = new[] { bar.ApplicationMenu.Text, Application.Instance?.Name, System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name }.FirstOrDefault(t => !string.IsNullOrEmpty(t));
            if (application.Count > 0)
                StandIn.Say($"{indent}menu \"{title}\"");
            foreach (var item in application)
                PrintMenuItem(item, indent + "  ");
            foreach (var item in bar.Items.Where(i => i != bar.ApplicationMenu && i != bar.HelpMenu))
                PrintMenuItem(item, indent);
            if (bar.HelpMenu.Items.Count > 0)
                PrintMenuItem(bar.HelpMenu, indent);
        }

        static void PrintMenuItem(MenuItem item, string indent)
        {
            if (item is SeparatorMenuItem || !item.Visible)
                return;
            StandIn.Say($"{indent}menu \"{item.Text}\"{(item.Enabled ? "" : " (disabled)")}");
            if (item is ButtonMenuItem submenu)
                foreach (var sub in submenu.Items)
                    PrintMenuItem(sub, indent + "  ");
        }

        static void PrintControl(Control control, string indent)
        {
            if (control == null || !control.Visible)
                return;
            // Layouts and plain panels only arrange; their children show at the same depth.
            var plain = control is Layout || control is StackLayout || control is DynamicLayout || control.GetType() == typeof(Panel) || control.GetType() == typeof(Scrollable);
            if (!plain)
                StandIn.Say(indent + Describe(control));
            if (control is Eto.Forms.Container container)
                foreach (var child in container.Controls.ToList())
                    PrintControl(child, plain ? indent : indent + "  ");
        }

        static string Describe(Control control)
        {
            var line = control.GetType().Name;
            switch (control)
            {
                case CheckBox box:
                    line += (box.Checked == true ? " [x]" : box.Checked == false ? " [ ]" : " [-]") + $" \"{box.Text}\"";
                    break;
                case RadioButton radio:
                    line += (radio.Checked ? " (o)" : " ( )") + $" \"{radio.Text}\"";
                    break;
                case TextControl text:
                    line += $" \"{text.Text}\"";
                    break;
                case GroupBox group:
                    line += $" \"{group.Text}\"";
                    break;
                case TabPage page:
                    line += $" \"{page.Text}\"";
                    break;
                case ListControl list:
                    line += $" \"{(list.SelectedIndex >= 0 ? list.ItemTextBinding?.GetValue(list.DataStore.ElementAt(list.SelectedIndex)) : "")}\"";
                    break;
                case ImageView view:
                    line += view.Image == null ? " (no image)" : $" {view.Image.Width}x{view.Image.Height}";
                    break;
                case ProgressBar progress:
                    line += $" {progress.Value}/{progress.MaxValue}";
                    break;
            }
            return control.Enabled ? line : line + " (disabled)";
        }
    }
}
