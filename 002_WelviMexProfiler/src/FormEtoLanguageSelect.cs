/*
 * Edits the UI and handbook language through two enum radio lists preset from a LangData object.
 * Only OK writes the choices back into that same object. Cancel, Escape or the close box leave it
 * as given, and Result then stays Cancel. IsDataChanged is computed before the write-back, so the
 * caller learns whether anything differs from what it passed in.
 */
using Eto.Forms;
using WelviMex.Basic;
using WelviMex.Common;
using WelviMex.Profiler;

namespace WelviMex.MultiPlatformUI
{
    /// <summary>
    /// Selects the UI language and the handbook language. The UI language applies at the next
    /// start.
    /// </summary>
    public class FormEtoLanguageSelect : Dialog<DialogResult>
    {
        /// <summary>
        /// The caller's instance is edited in place, so the caller reads the choices through its
        /// own reference after OK.
        /// </summary>
        public class LangData
        {
            public LanguageSettings.LanguageUI LanguageUI { get; set; }
            public LanguageSettings.LanguageManual LanguageManual { get; set; }
        }

        private EnumRadioButtonList<LanguageSettings.LanguageUI> rbLangUI = new EnumRadioButtonList<LanguageSettings.LanguageUI>
        {
            Orientation = Orientation.Vertical,
            Spacing = LBEtoCommon.SpacingS,
            Padding = LBEtoCommon.Padding,
        };
        private EnumRadioButtonList<LanguageSettings.LanguageManual> rbLangManual = new EnumRadioButtonList<LanguageSettings.LanguageManual>
        {
            Orientation = Orientation.Vertical,
            Spacing = LBEtoCommon.SpacingS,
            Padding = LBEtoCommon.Padding,
        };

        /// <summary>
        /// True after OK when a choice differs from the data given.
        /// </summary>
        public bool IsDataChanged { get; private set; }

        public FormEtoLanguageSelect(LangData langData)
        {
            Title = Resources.Menu_LangSettings;
            // Preset so that closing by the close box returns Cancel.
            Result = DialogResult.Cancel;

            // Each named language shows under its own name, not from Resources; any other member
            // shows as Auto.
            rbLangUI.GetText = arg =>
            {
                switch (arg)
                {
                    case LanguageSettings.LanguageUI.edeDE: return "Deutsch";
                    case LanguageSettings.LanguageUI.efrFR: return "Français";
                    case LanguageSettings.LanguageUI.eenUS: return "English";
                    default: return "Auto";
                }
            };
            // Any member other than the three languages shows as Default.
            rbLangManual.GetText = arg =>
            {
                switch (arg)
                {
                    case LanguageSettings.LanguageManual.eDE: return "Deutsch";
                    case LanguageSettings.LanguageManual.eFR: return "Français";
                    case LanguageSettings.LanguageManual.eEN: return "English";
                    default: return "Default";
                }
            };
            rbLangUI.SelectedValue = langData.LanguageUI;
            rbLangManual.SelectedValue = langData.LanguageManual;

            var btnOk = new Button { Text = "OK" };
            var btnCancel = new Button { Text = Resources.Btn_Cancel };
            btnOk.Click += (sender, e) =>
            {
                // This must run before the two assignments below, or it would always be false;
                // e.g. UI eenUS changed to edeDE gives true even when the handbook choice is
                // unchanged.
                IsDataChanged = rbLangUI.SelectedValue != langData.LanguageUI || rbLangManual.SelectedValue != langData.LanguageManual;
                langData.LanguageUI = rbLangUI.SelectedValue;
                langData.LanguageManual = rbLangManual.SelectedValue;
                // The Ok result becomes the result of the modal dialog, so the caller can tell OK
                // from cancel.
                Close(DialogResult.Ok);
            };
            // Cancel leaves langData untouched and IsDataChanged false.
            btnCancel.Click += (sender, e) => Close(DialogResult.Cancel);
            DefaultButton = btnOk;
            AbortButton = btnCancel;

            Content = new TableLayout
            {
                Padding = LBEtoCommon.Padding,
                Spacing = LBEtoCommon.Spacing,
                Rows =
                {
                    new TableRow(
                        new GroupBox { Text = "User interface", Content = rbLangUI },
                        new GroupBox { Text = Resources.Menu_Handbook, Content = rbLangManual }),
                    new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = LBEtoCommon.Spacing.Width,
                        Items =
                        {
                            new StackLayoutItem { Expand = true },
                            btnCancel,
                            btnOk,
                        }
                    },
                }
            };
        }
    }
}
