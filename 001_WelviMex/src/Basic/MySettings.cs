namespace WelviMex.Basic
{
    /// <summary>
    /// Fixed settings of the profile generation.
    /// </summary>
    public static class MySettings
    {
        /// <summary>
        /// The printer is driven with RGB, so the profile is an RGB output profile (no CMYK
        /// separation).
        /// </summary>
        public static bool isCMYK = false;

        /// <summary>
        /// Weight of each face neighbour (distance 1) in the B2A blur, against 1 for the cell
        /// itself: the cell keeps 1/1.6 of its value, each of its six neighbours adds 1/16. 0 turns
        /// the blur off.
        /// </summary>
        public static double blurWeightNeighbor = 0.1;

        /// <summary>
        /// Samples at the RGB cube surface are also entered this many Lab grid steps farther out,
        /// so that cells just beyond the gamut start from an edge colour instead of staying empty.
        /// 0 turns it off.
        /// </summary>
        public static double rgbEdgeSmear = 1.0;

        /// <summary>
        /// The black point is the simulated Lab of device RGB 0,0,0 (true) or the darkest averaged
        /// measurement cell (false).
        /// </summary>
        public static bool bBlackPointRGBZero = true;

        /// <summary>
        /// Black point scaling of the perceptual tables.
        /// </summary>
        public enum PerceptScaling
        {
            LinearLScaling,
            LinearYScaling
        }
    }
}
