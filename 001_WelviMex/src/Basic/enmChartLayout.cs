/*
 * Two chart layout choices; eLegacy is 0, so it is the default.
 */
namespace WelviMex.Basic
{
    public enum enmChartLayout
    {
        eLegacy,
        eCD,
    }
}
