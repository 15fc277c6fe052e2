// Stand-in for Eto's Mac platform: the UITimer handler (NSTimer), MessageBox (NSAlert) and the
// file dialogs (NSOpenPanel, NSSavePanel). Ticks run on the UI loop; the answers of a user come
// from StandIn's queue, and with none queued a dialog answers Cancel, a message box its default.
using System;
using System.IO;
using Eto.Forms;

namespace Eto.Mac
{
    internal class TimerPart : HandlerPart
    {
        UiLoop.Ticker ticker;

        public void Start()
        {
            Stop();
            var timer = (UITimer)Widget;
            ticker = new UiLoop.Ticker
            {
                Interval = TimeSpan.FromSeconds(Math.Max(0.001, (double)Bag["Interval"])),
                Tick = () => ((UITimer.ICallback)Callback).OnElapsed(timer, EventArgs.Empty),
            };
            UiLoop.Start(ticker);
        }

        public void Stop()
        {
            if (ticker != null)
                UiLoop.Stop(ticker);
            ticker = null;
        }
    }

    internal class MessageBoxPart : HandlerPart
    {
        public DialogResult ShowDialog(Control parent)
        {
            var buttons = (MessageBoxButtons)Bag["Buttons"];
            var answer = StandIn.Take(a => a is DialogResult) is DialogResult given ? given : Default(buttons, (MessageBoxDefaultButton)Bag["DefaultButton"]);
            StandIn.Say($"message box \"{Bag["Caption"]}\": {Bag["Text"]} [{buttons}] -> {answer}");
            return answer;
        }

        static DialogResult Default(MessageBoxButtons buttons, MessageBoxDefaultButton button)
        {
            var yesNo = buttons == MessageBoxButtons.YesNo || buttons == MessageBoxButtons.YesNoCancel;
            if (button == MessageBoxDefaultButton.No)
                return DialogResult.No;
            if (button == MessageBoxDefaultButton.Cancel)
                return DialogResult.Cancel;
            return yesNo ? DialogResult.Yes : DialogResult.Ok;
        }
    }

    /// <summary>Open, save and select-folder dialogs: a queued path answers Ok with it.</summary>
    internal class FileDialogPart : HandlerPart
    {
        public DialogResult ShowDialog(Window parent)
        {
            var answer = StandIn.Take(a => a is string || a is DialogResult);
            var result = answer is DialogResult given ? given : answer is string ? DialogResult.Ok : DialogResult.Cancel;
            if (answer is string path)
            {
                if (Widget is SelectFolderDialog)
                    Bag["Directory"] = path;
                else
                {
                    Bag["FileName"] = path;
                    Bag["Directory"] = new Uri(Path.GetDirectoryName(Path.GetFullPath(path)));
                    if (Widget is OpenFileDialog)
                        Bag["Filenames"] = new[] { path };
                }
            }
            StandIn.Say($"{Widget.GetType().Name} \"{Bag["Title"]}\" -> {answer ?? result}");
            return result;
        }
    }
}
