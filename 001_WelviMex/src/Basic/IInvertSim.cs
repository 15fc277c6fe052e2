/*
 * Maps a Lab vector back to an input vector, optionally also returning a double.
 */
using MathNet.Numerics.LinearAlgebra;

namespace WelviMex.Basic
{
    public interface IInvertSim
    {
        double FindInverse(Vector lab, out Vector result);
        Vector FindInverse(Vector lab);
    }
}
