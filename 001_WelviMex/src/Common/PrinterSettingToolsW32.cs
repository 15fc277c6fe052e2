/*
 * Declares an empty class with only a parameterless constructor and no members.
 */
using Eto;
using Eto.Forms;
using WelviMex.Basic;


namespace WelviMex.Common
{
    public class PrinterSettingToolsW32
    {
        public PrinterSettingToolsW32()
        {
        }
    }
}
