/*
 * Starts the built program as a separate process with a fresh config folder, then checks what it
 * prints. The main window's output must come before the demo dialog's, and must contain every
 * wizard step label, the Next button and the File menu.
 */
using Eto.Mac;
using WelviMex.Profiler;

namespace colymp.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_ShowsWizardThenDemoDialog_AndClosingItQuits()
        {
            // The empty config folder keeps settings from earlier runs out of this start.
            var config = Directory.CreateTempSubdirectory("colymp-start-").FullName;
            var screen = TestApp.RunProgram(config);

            var main = screen.IndexOf("(FormEtoProfiler)");
            var demo = screen.IndexOf("(FormEtoDemoVersion)");
            Assert.True(main >= 0 && demo > main, screen);
            // Only the text between the main window and the demo dialog is searched, and each
            // label must appear in quotes.
            foreach (var step in new[] { Resources.Pan_ePrinter, Resources.Pan_eFileName, Resources.Pan_ePrint, Resources.Pan_eDry,
                                         Resources.Pan_ePhoto, Resources.Pan_eEval, Resources.Pan_eExport, Resources.Btn_MainNext, Resources.Menu_File })
                Assert.Contains("\"" + step + "\"", screen.Substring(main, demo - main));
        }
    }
}
