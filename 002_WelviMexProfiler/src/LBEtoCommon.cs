using Eto.Drawing;

namespace WelviMex.Common
{
    /// <summary>
    /// Common layout constants of the Eto dialogs and panels.
    /// </summary>
    public static class LBEtoCommon
    {
        public static readonly Padding Padding  = new Padding(10);
        public static readonly Size    Spacing  = new Size(8, 8);
        public static readonly Size    SpacingS = new Size(4, 4);
    }
}
