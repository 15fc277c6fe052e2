using System.Reflection;
using Eto.Forms;
using WelviMex.Common;
using WelviMex.Profiler;

namespace WelviMex.MultiPlatformUI
{
    /// <summary>
    /// About box: program name, version and the licence state held by LiPo.
    /// </summary>
    public class FormEtoAbout : Dialog
    {
        public FormEtoAbout(LiPo liPo)
        {
            Title = Resources.Menu_About;
            Resizable = false;

            var version = Assembly.GetExecutingAssembly().GetName().Version;
            // ActivationTime already reads the "not yet" text while the demo state holds.
            var licState = liPo.IsDV ? Resources.Lab_DemoVersionTitle : "Activated";

            var btnClose = new Button { Text = "OK" };
            btnClose.Click += (sender, e) => Close();
            DefaultButton = btnClose;
            AbortButton = btnClose;

            Content = new StackLayout
            {
                Padding = LBEtoCommon.Padding,
                Spacing = LBEtoCommon.SpacingS.Height,
                HorizontalContentAlignment = HorizontalAlignment.Center,
                Items =
                {
                    new Label { Text = GlobalCnsts.ProfName + " " + version },
                    new Label { Text = licState },
                    new Label { Text = "Activation: " + liPo.ActivationTime },
                    btnClose,
                }
            };
        }
    }
}
