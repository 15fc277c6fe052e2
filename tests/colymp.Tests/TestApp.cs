using System.Diagnostics;
using Eto.Forms;
using Eto.Mac;
using WelviMex.Profiler;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace colymp.Tests
{
    /// <summary>
    /// The program on the stand-in platform, as MainClass joins it: one Eto application for the
    /// whole test run, user settings, recent files and printed pages in a scratch folder.
    /// </summary>
    public static class TestApp
    {
        public static readonly string Scratch = Directory.CreateTempSubdirectory("colymp-tests-").FullName;
        public static readonly string PrinterDir = Path.Combine(Scratch, "printer");

        static TestApp()
        {
            Directory.CreateDirectory(Path.Combine(Scratch, "config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Scratch, "config"));
            Environment.SetEnvironmentVariable("COLYMP_PRINTER_DIR", PrinterDir);
            Environment.SetEnvironmentVariable("PATH", Path.Combine(RepoRoot, "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            new Application(Eto.Platforms.macOS);
        }

        public static string RepoRoot
        {
            get
            {
                var dir = AppContext.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "colymp.slnx")))
                    dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        /// <summary>Starts the main window; the demo dialog that follows is answered "continue as demo".</summary>
        public static FormEtoProfiler OpenMainWindow()
        {
            StandIn.Reset();
            var form = new FormEtoProfiler();
            StandIn.Answer((Action<Window>)(w => Click(w, WelviMex.Profiler.Resources.Btn_Demo)));
            form.Show();
            StandIn.Pump();
            return form;
        }

        public static IEnumerable<Control> Controls(Control root) =>
            root is Container c ? new[] { root }.Concat(c.Children) : new[] { root };

        public static T Find<T>(Control root, string text) where T : TextControl =>
            Controls(root).OfType<T>().First(c => c.Text == text);

        /// <summary>Clicks a button by its text on the UI loop and runs the loop until what the click started is done.</summary>
        public static void Click(Control root, string text)
        {
            var button = Find<Button>(root, text);
            Application.Instance.AsyncInvoke(button.PerformClick);
            StandIn.Pump();
        }

        public static void Menu(FormEtoProfiler form, string text)
        {
            var menus = form.Menu.Items.Concat(new MenuItem[] { form.Menu.AboutItem, form.Menu.ApplicationMenu, form.Menu.HelpMenu });
            var item = MenuItems(menus).First(m => m.Text == text);
            Application.Instance.AsyncInvoke(item.PerformClick);
            StandIn.Pump();
        }

        static IEnumerable<MenuItem> MenuItems(IEnumerable<MenuItem> items) =>
            items.SelectMany(m => new[] { m }.Concat(m is ButtonMenuItem b ? MenuItems(b.Items) : Enumerable.Empty<MenuItem>()));

        /// <summary>Goes to the next wizard page with the Next button.</summary>
        public static void Next(FormEtoProfiler form) => Click(form, WelviMex.Profiler.Resources.Btn_MainNext);

        public static bool IsEnabled(FormEtoProfiler form, string buttonText) => Find<Button>(form, buttonText).Enabled;

        /// <summary>Runs the built program as the README's start command does and returns what it printed.</summary>
        public static string RunProgram(string configHome, int timeoutMs = 60000)
        {
            var psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "lordazaProfiler.dll"))
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            psi.Environment["XDG_CONFIG_HOME"] = configHome;
            psi.Environment["COLYMP_PRINTER_DIR"] = PrinterDir;
            using var p = Process.Start(psi);
            var output = p.StandardOutput.ReadToEndAsync();
            Assert.True(p.WaitForExit(timeoutMs), "the program did not end");
            return output.Result;
        }
    }
}
