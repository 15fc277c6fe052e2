using MathNet.Numerics.LinearAlgebra;
using WelviMex.Basic;

namespace WelviMex.ProfilerBasic
{
    /// <summary>
    /// Common base of the inverse simulators: the one-argument FindInverse returns the result of
    /// the two-argument one.
    /// </summary>
    public abstract class InvertSimBase : IInvertSim
    {
        public abstract double FindInverse(Vector lab, out Vector result);

        public Vector FindInverse(Vector lab)
        {
            Vector result;
            FindInverse(lab, out result);
            return result;
        }
    }
}
