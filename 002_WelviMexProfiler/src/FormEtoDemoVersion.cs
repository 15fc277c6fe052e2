/*
 * Offers a way out of the demo state at start. The demo and quit buttons set dialogResult and
 * close, and that field holds the outcome after the dialog ends. Activation runs asynchronously
 * through LiPo, which also keeps the serial number. Success is judged by LiPo.IsDV after the call,
 * not by the returned result, whose fields only feed the error text.
 */
using System;
using Eto.Forms;
using WelviMex.Basic;
using WelviMex.Common;
using WelviMex.Profiler;

namespace WelviMex.MultiPlatformUI
{
    /// <summary>
    /// Shown at start while LiPo says demo version: continue as demo, quit, buy or activate online.
    /// </summary>
    public class FormEtoDemoVersion : Dialog
    {
        public enum enmDialogResult { quitApplication, goDv }

        /// <summary>
        /// Stays quitApplication when the window is closed by its close box.
        /// </summary>
        public enmDialogResult dialogResult = enmDialogResult.quitApplication;

        private LiPo liPo;
        private TextBox txtSerialNumber = new TextBox();
        private Button btnDemo = new Button { Text = Resources.Btn_Demo };
        private Button btnQuit = new Button { Text = Resources.Btn_DemoCancel };
        private Button btnBuy = new Button { Text = Resources.Btn_Buy };
        private Button btnActivate = new Button { Text = Resources.Btn_ActivateDlg };

        public FormEtoDemoVersion(LiPo liPo)
        {
            this.liPo = liPo;
            Title = Resources.Lab_DemoVersionTitle;
            // A missing stored serial number shows as an empty box.
            txtSerialNumber.Text = liPo.SerialNumberFromRegistry ?? "";

            btnDemo.Click += (sender, e) => { dialogResult = enmDialogResult.goDv; Close(); };
            btnQuit.Click += (sender, e) => { dialogResult = enmDialogResult.quitApplication; Close(); };
            btnBuy.Click += (sender, e) => Application.Instance.Open(GlobalCnsts.ColympURL);
            btnActivate.Click += BtnActivate_Click;
            // Enter continues as demo; Escape quits, the same result as the close box.
            DefaultButton = btnDemo;
            AbortButton = btnQuit;

            Content = new StackLayout
            {
                Padding = LBEtoCommon.Padding,
                Spacing = LBEtoCommon.Spacing.Height,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Items =
                {
                    new Label { Text = Resources.Lab_DemoVersion, Wrap = WrapMode.Word, Width = 400 },
                    new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = LBEtoCommon.Spacing.Width,
                        Items = { new StackLayoutItem(txtSerialNumber, true), btnActivate }
                    },
                    new StackLayout
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = LBEtoCommon.Spacing.Width,
                        Items = { btnBuy, new StackLayoutItem { Expand = true }, btnQuit, btnDemo }
                    },
                }
            };
        }

        /// <summary>
        /// Online activation. The dialog closes as demo-free only when LiPo's own check then says
        /// licensed.
        /// </summary>
        private async void BtnActivate_Click(object sender, EventArgs e)
        {
            // The button stays disabled during the await so that a second click cannot start
            // another activation; finally enables it again on every path.
            btnActivate.Enabled = false;
            try
            {
                // The trimmed serial number is stored before the online call, so it stays stored
                // even when activation fails or throws.
                liPo.SerialNumberFromRegistry = txtSerialNumber.Text.Trim();
                var res = await liPo.ActivateOnlineAsync(txtSerialNumber.Text.Trim());
                if (!liPo.IsDV)
                {
                    MessageBox.Show(this, "Activated: " + liPo.ActivationTime, Title);
                    // goDv also lets the program continue, now licensed.
                    dialogResult = enmDialogResult.goDv;
                    Close();
                    return;
                }
                // LiPo's own error text wins over the response message; when both are empty, the
                // LicResult value is shown by its name.
                var msg = string.IsNullOrEmpty(liPo.ErrorMessages) ? res.ErrorMsg : liPo.ErrorMessages;
                MessageBox.Show(this, string.IsNullOrEmpty(msg) ? res.LicResult.ToString() : msg, Title, MessageBoxType.Error);
            }
            catch (Exception ex)
            {
                // Errors from LiPo or the network show the error box and leave the dialog open for
                // another try.
                ex.ExceptionMessageBox();
            }
            finally
            {
                btnActivate.Enabled = true;
            }
        }
    }
}
