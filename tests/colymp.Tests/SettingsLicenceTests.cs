/*
 * Drives the language settings, About, handbook and licence features through the main window on
 * the StandIn platform, and also checks LiPo directly without any UI. Each UI test opens a
 * FormEtoProfiler and queues the answer a dialog will get with StandIn.Answer. It then triggers a
 * menu item or button and reads the saved settings, the StandIn log or LiPo properties. Language
 * choices, the handbook language and the activation server list are shared process-wide, so each
 * test that changes them sets them back. Licence tests run inside WithLicenceFolder, which creates
 * the licence file's folders around the test body and removes them afterwards.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using ActivationServer.StandIn;
using Eto.Forms;
using Eto.Mac;
using Newtonsoft.Json.Linq;
using WelviMex.Basic;
using WelviMex.Common;
using WelviMex.MultiPlatformUI;
using WelviMex.Profiler;
using static colymp.Tests.TestApp;
using Cl = WelviMex.Common.LicenseResponseCl.eLicServerResponse;

namespace colymp.Tests
{
    /// <summary>Jobs J11-J14: language settings, About, handbook, licence and activation.</summary>
    public class SettingsLicenceTests
    {
        [Fact]
        public void LanguageDialog_OkStoresChoices_CancelKeepsThem_NextStartTakesGerman()
        {
            var form = OpenMainWindow();
            // Both settings are static and outlive a test, so they are set to known values first;
            // the Cancel check below depends on eAuto being the starting value.
            LanguageSettings.UserSettLangUI = LanguageSettings.LanguageUI.eAuto;
            LanguageSettings.UserSettLangManual = LanguageSettings.LanguageManual.eDefault;

            // French and English are selected but then cancelled, so the UI language must stay at
            // eAuto.
            ChooseLanguages(form, LanguageSettings.LanguageUI.efrFR, LanguageSettings.LanguageManual.eEN, Resources.Btn_Cancel);
            Assert.Equal(LanguageSettings.LanguageUI.eAuto, LanguageSettings.UserSettLangUI);

            ChooseLanguages(form, LanguageSettings.LanguageUI.edeDE, LanguageSettings.LanguageManual.eFR, "OK");
            // After OK both choices are written to the user settings, and the test reads them back
            // as stored integers.
            Assert.Equal(1, CommonMethods.UserSettingsRead("languageSetting", null));
            Assert.Equal(2, CommonMethods.UserSettingsRead("languageManual", null));
            // The stored UI choice maps to the de-DE culture that the next start would use.
            Assert.Equal("de-DE", LanguageSettings.CultureInfoFromLangSetting(LanguageSettings.UserSettLangUI).Name);
            // Sets the UI language back to eAuto so that later tests do not start in German.
            LanguageSettings.UserSettLangUI = LanguageSettings.LanguageUI.eAuto;
            form.Close();
        }

        [Fact]
        public void About_ShowsDemoWhileUnlicensed()
        {
            var form = OpenMainWindow();
            // The log is cleared so that the search below finds only output from this About
            // dialog.
            StandIn.Log.Clear();
            Menu(form, Resources.Menu_About);
            // Lines before the first one naming FormEtoAbout are skipped, so text printed by the
            // main window cannot satisfy the checks.
            var about = string.Join("\n", StandIn.Log.SkipWhile(l => !l.Contains("(FormEtoAbout)")));
            Assert.Contains(Resources.Lab_DemoVersionTitle, about);
            Assert.Contains(WelviMex.Basic.Properties.Resources.Activation_notYet, about);
            form.Close();
        }

        [Fact, System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
        public void Handbook_OpensManualOfChosenLanguage()
        {
            var form = OpenMainWindow();
            var dir = Directory.CreateTempSubdirectory("colymp-open-").FullName;
            var record = Path.Combine(dir, "opened.txt");
            // The wrapper runs the repository's open command and writes its output to a .tmp file.
            // It then renames that file, so the record file appears only once it is complete and
            // the wait below cannot read it half-written.
            File.WriteAllText(Path.Combine(dir, "open"), $"#!/bin/sh\n\"{RepoRoot}/stubs/bin/open\" \"$@\" > \"{record}.tmp\" 2>&1; mv \"{record}.tmp\" \"{record}\"\n");
            // 0b111_101_101 is mode 755 (rwxr-xr-x), so the script can be executed.
            File.SetUnixFileMode(Path.Combine(dir, "open"), (UnixFileMode)0b111_101_101);
            var path = Environment.GetEnvironmentVariable("PATH");
            try
            {
                // The wrapper's folder is put at the front of PATH, so a lookup of open finds the
                // wrapper first.
                Environment.SetEnvironmentVariable("PATH", dir + Path.PathSeparator + path);
                LanguageSettings.UserSettLangManual = LanguageSettings.LanguageManual.eFR;
                Menu(form, Resources.Menu_Handbook);
                Assert.True(SpinWait.SpinUntil(() => File.Exists(record), 10000));
                // With eFR chosen, the recorded output must name the French manual under
                // AdditionalFiles in the build folder.
                Assert.Equal("open: " + Path.Combine(AppContext.BaseDirectory, "AdditionalFiles", "ManualMac_fr.pdf"), File.ReadAllText(record).Trim());
            }
            finally
            {
                // PATH and the handbook language are restored even when an assertion fails, so
                // later tests are not affected.
                Environment.SetEnvironmentVariable("PATH", path);
                LanguageSettings.UserSettLangManual = LanguageSettings.LanguageManual.eDefault;
                form.Close();
            }
        }

        [Fact]
        public async Task DemoDialog_ActivationIsRefusedByServer_AndUnreachableServersAreReported()
        {
            // A local activation server on a free port is made the only configured server, so the
            // first activation reaches it.
            using var server = new StandInActivationServer();
            server.Start(FreePort());
            CommonMethods.UserSettingsWrite("activationServers", server.BaseAddress);
            try
            {
                var form = Activate("SN-12345");
                // The server must have received exactly one request for this one activation
                // attempt.
                Assert.Equal(1, server.RequestCount);
                // The server's refusal is shown in a message box naming eCodeInvalid, and the
                // program continues with IsDV set.
                Assert.Contains(StandIn.Log, l => l.StartsWith("message box") && l.Contains(nameof(Cl.eCodeInvalid)));
                Assert.True(form.Vm.LiPo.IsDV);
                form.Close();

                // Each port is bound and released by FreePort, so nothing is expected to listen on
                // these two addresses.
                var dead = new[] { "http://127.0.0.1:" + FreePort(), "http://127.0.0.1:" + FreePort() };
                CommonMethods.UserSettingsWrite("activationServers", string.Join(",", dead));
                form = Activate("SN-12345");
                // A single message box must mention every unreachable address followed by ": ", so
                // each server's failure is reported.
                Assert.Contains(StandIn.Log, l => l.StartsWith("message box") && dead.All(a => l.Contains(a + ": ")));
                Assert.True(form.Vm.LiPo.IsDV);
                form.Close();

                // The same failure is checked without the UI: ActivateOnlineAsync returns
                // eServerNotFound and ErrorMessages names each address.
                var liPo = new LiPo();
                Assert.Equal(Cl.eServerNotFound, (await liPo.ActivateOnlineAsync("SN-12345")).LicResult);
                Assert.All(dead, a => Assert.Contains(a + ": ", liPo.ErrorMessages));
            }
            finally
            {
                // Clears the server list in finally, so no other test tries these addresses.
                CommonMethods.UserSettingsWrite("activationServers", "");
            }
        }

        [Fact]
        public void Offline_RequestJson_AndResponsesEndAsTheirResult()
        {
            // Reading Scratch runs TestApp's static constructor, which sets the config folder and
            // environment before LiPo is created.
            _ = Scratch;
            var liPo = new LiPo();
            var request = JObject.Parse(liPo.GenerateOfflineRequest("SN-777"));
            Assert.Equal(GlobalCnsts.licenseProductID, (int)request["Product"]);
            Assert.Equal("SN-777", (string)request["SerialNumber"]);
            // The expected HardwareID is the first 8 hex characters of the SHA-256 of a fixed
            // UTF-8 string, the same value ForgedLicence embeds.
            Assert.Equal(Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("42")))[..8], (string)request["HardwareID"]);

            // Three offline responses are checked: result code 3 maps to eCodeInvalid, code 77 to
            // eDummy, and text that is not JSON to eInvalidResponseFile.
            foreach (var (json, expected) in new[] { ("{\"LicResult\":3}", Cl.eCodeInvalid), ("{\"LicResult\":77}", Cl.eDummy), ("no json {", Cl.eInvalidResponseFile) })
            {
                var res = liPo.ProcessOfflineResponse(json);
                Assert.Equal(expected, res.LicResult);
                // After each call ErrorMessages holds exactly that response's message, so messages
                // from earlier responses do not remain.
                Assert.Equal(res.ErrorMsg, liPo.ErrorMessages);
            }
            // The malformed response is processed last, so the remaining message names the JSON
            // parser's exception.
            Assert.Contains("JsonReaderException", liPo.ErrorMessages);

            WithLicenceFolder(() =>
            {
                // An accepted result code carrying a licence whose signature fails must still end
                // as eInvalidLicense and leave the licence state unchanged.
                var forged = new JObject { ["LicResult"] = 1, ["License"] = ForgedLicence() }.ToString();
                Assert.Equal(Cl.eInvalidLicense, liPo.ProcessOfflineResponse(forged).LicResult);
                Assert.True(liPo.IsDV);
                Assert.Equal(WelviMex.Basic.Properties.Resources.Activation_notYet, liPo.ActivationTime);
            });
        }

        [Fact]
        public void Init2_LicenceFileWithBadSignatureOrUnreadable_StaysDemo()
        {
            _ = Scratch;
            WithLicenceFolder(() =>
            {
                var liPo = new LiPo();
                // With no licence file present, Init2 leaves IsDV set.
                liPo.Init2();
                Assert.True(liPo.IsDV);

                File.WriteAllText(GlobalCnsts.ColympProtFilePathLB, ForgedLicence());
                liPo.Init2();
                Assert.True(liPo.IsDV);
                // A forged file leaves IsDV set, and PartOfTrafo is expected to be 10.
                Assert.Equal(10, liPo.PartOfTrafo);

                StandIn.Reset();
                // An unclosed element makes the file unreadable as a licence, and the test expects
                // a message box for it.
                File.WriteAllText(GlobalCnsts.ColympProtFilePathLB, "<License>");
                liPo.Init2();
                Assert.True(liPo.IsDV);
                Assert.Contains(StandIn.Log, l => l.StartsWith("message box"));
            });
        }

        static void ChooseLanguages(FormEtoProfiler form, LanguageSettings.LanguageUI ui, LanguageSettings.LanguageManual manual, string button)
        {
            // The answer is queued before the menu click because Menu runs the UI loop until the
            // dialog has been handled.
            StandIn.Answer((Action<Window>)(w =>
            {
                // Each dialog holds one radio list per enum, and Single fails if either list is
                // missing or duplicated.
                Controls(w).OfType<EnumRadioButtonList<LanguageSettings.LanguageUI>>().Single().SelectedValue = ui;
                Controls(w).OfType<EnumRadioButtonList<LanguageSettings.LanguageManual>>().Single().SelectedValue = manual;
                Click(w, button);
            }));
            Menu(form, Resources.Menu_LangSettings);
        }

        // Starts the main window and, in its demo dialog, activates with the serial number, then continues as demo.
        static FormEtoProfiler Activate(string serial)
        {
            StandIn.Reset();
            var form = new FormEtoProfiler();
            // Queued before Show, so the demo dialog receives the serial number, the activation
            // attempt and then the demo button in that order.
            StandIn.Answer((Action<Window>)(w =>
            {
                Controls(w).OfType<TextBox>().Single().Text = serial;
                Click(w, Resources.Btn_ActivateDlg);
                Click(w, Resources.Btn_Demo);
            }));
            form.Show();
            StandIn.Pump();
            return form;
        }

        static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port, which is read and then
            // released for the caller.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // A licence for this machine's id whose signature does not verify.
        static string ForgedLicence() =>
            "<License><LicenseAttributes><Attribute name=\"HwIDAttrib\">" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("42")))[..8] +
            "</Attribute></LicenseAttributes><ProductFeatures><Feature name=\"FeaturesJson\">{\"Lang\":\"all\"}</Feature></ProductFeatures>" +
            "<Signature>" + Convert.ToBase64String(new byte[64]) + "</Signature></License>";

        // Runs with the licence folder (under /Users/Shared) present, then removes the file and the folders it made.
        static void WithLicenceFolder(Action act)
        {
            var file = GlobalCnsts.ColympProtFilePathLB;
            // Stops the test instead of overwriting or deleting a licence that is already
            // installed.
            Assert.False(File.Exists(file), "a licence file is already installed at " + file);
            var made = new List<string>();
            // Collects each missing ancestor folder, deepest first. For example, if only A exists
            // and the file is A/B/C/lic, the list is A/B/C then A/B.
            for (var d = Path.GetDirectoryName(file); !Directory.Exists(d); d = Path.GetDirectoryName(d))
                made.Add(d);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            try { act(); }
            finally
            {
                // Deletes the file, then the collected folders in list order, so each folder is
                // already empty when it is removed.
                File.Delete(file);
                foreach (var d in made)
                    Directory.Delete(d);
            }
        }
    }
}
