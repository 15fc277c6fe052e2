/*
 * Starts the macOS profiler GUI by creating the Eto application, setting the default UI culture
 * from the user's language setting, and running the profiler form.
 */
using System.Globalization;

namespace lordazaProfiler.XamMac
{
    static class MainClass
    {
        static void Main(string[] args)
        {
            // Create the Eto application on the macOS backend first.
            var app = new Eto.Forms.Application(Eto.Platforms.macOS);

            // This is set before the form is constructed, so the form is created under the chosen
            // culture.
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture
                = WelviMex.Basic.LanguageSettings.CultureInfoFromLangSetting(
                            WelviMex.Basic.LanguageSettings.UserSettLangUI);

            app.Run(new WelviMex.Profiler.FormEtoProfiler());
        }
    }
}
