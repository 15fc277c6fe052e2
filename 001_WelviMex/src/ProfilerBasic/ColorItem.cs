/*
 * Groups an RGB vector, its Lab vector and a dE value for one colour.
 */
using MathNet.Numerics.LinearAlgebra;
namespace WelviMex.ProfilerBasic
{
    public struct ColorItem
    {
        public Vector rgb;
        public Vector lab;
        public double dE;
    }
}
