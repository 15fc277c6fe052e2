namespace WelviMex.Basic
{
    /// <summary>
    /// Fills the holes of a MultiDim from its neighbours with weights that depend on the distance
    /// only (1/dist²), the same in every direction and for every value.
    /// </summary>
    public class FillIsotropic : FillMultiDim
    {
        public FillIsotropic(MultiDim mDimData, MultiDim mDimFlag)
            : base(mDimData, mDimFlag)
        {
        }

        protected override void PostTreatment(int[] mDimIndex)
        {
        }

        protected override double WeightOfNeighborDoFill(NeighborInfo neighbor, int[] mDimIndexHere)
        {
            return 1.0 / (neighbor.dist * neighbor.dist);
        }

        protected override double WeightOfNeighborDoBlur3d(NeighborInfo neighbor, int[] mDimIndexHere)
        {
            return MySettings.blurWeightNeighbor / (neighbor.dist * neighbor.dist);
        }
    }
}
