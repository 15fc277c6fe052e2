/*
 * Finds an RGB input in 0..1 whose simulated color matches a target Lab, using a damped
 * secant-Newton iteration in the simulator's native space. CalcSecantMatrix estimates by finite
 * differences how each input channel moves the native output around the current point. FindInverse
 * solves that linear system for a correction, backtracks, and accepts a move only when the native
 * residual shrinks. Success is judged in Lab: the Lab distance is returned once it falls below
 * 0.1, otherwise double.MaxValue.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using WelviMex.Basic;

namespace WelviMex.ProfilerBasic
{
    public class InvertSim:InvertSimBase
    {
        private IColorSim simObject;
        private Vector startValue;
        private Vector labAtStart;
        /// <summary>
        /// Seed 0 makes the random step resets repeat from run to run.
        /// </summary>
        Random rnd = new Random(0);

        public InvertSim(IColorSim simObject)
        {
            this.simObject = simObject;
            startValue = HeMe.NewVect3(0.5, 0.4, 0.4);
            labAtStart = simObject.SimulateLabAt(startValue);
        }

        Matrix CalcSecantMatrix(Vector v, Vector step)
        {
            Matrix m = new Matrix(3, v.Length);
            Vector xrgbNull = simObject.SimulateNativeAt(v); //zero point
            Vector vCloned = v.Clone(); //rgb
            for (int iCell = 0; iCell < v.Length; iCell++)
            {
                double stepThis = step[iCell];
                // A zero step would divide by zero below, so it falls back to 0.001.
                if (stepThis == 0)
                {
                    stepThis = 0.001;
                }
                // Probes stay inside 0..1 by reversing direction: at 0.95 with step 0.1 the probe
                // goes to 0.85.
                if(v[iCell]+stepThis>1.0 || v[iCell]+stepThis<0.0)
                {
                    stepThis = -stepThis;
                }
                vCloned[iCell] = vCloned[iCell] + stepThis;
                Vector xrgbStep = simObject.SimulateNativeAt(vCloned);
                Vector columnInMatrix = (xrgbStep - xrgbNull) / stepThis;
                m.SetColumnVector(columnInMatrix, iCell);
                // Undoing the offset keeps each column a change of one channel only.
                vCloned[iCell] = vCloned[iCell] - stepThis;
            }
            return m;
        }

        public override double FindInverse(Vector lab, out Vector result)
        {
            Vector xrgbTarget = simObject.LabToNative(lab);
            result = startValue;
            Matrix m ;
            Matrix invVector = new Matrix(3, 1);
            Vector step = new Vector(3, 0.1);
            // If the matrix is singular, newResult keeps its previous value (zeros on the first
            // pass) and is still tested.
            Vector newResult = new Vector(3, 0);
            Vector solution = new Vector(3, 0);
            int cntErr = 0;
            double startDiv = 0.01;
            // The Lab distance of the start value, the base of the first progress ratio.
            double distOrig = (lab - simObject.SimulateLabAt(startValue)).Norm();
            double prevDist = distOrig;
            for (int iter = 0; iter < 200;iter++)
            {
                m = CalcSecantMatrix(result, step);
                var restError = xrgbTarget - simObject.SimulateNativeAt(result);
                if (m.LUDecomposition.IsNonSingular)
                {
                    invVector.SetColumnVector(restError, 0);
                    solution = m.Solve(invVector).GetColumnVector(0);
                    newResult = result + 0.6*solution;
                }
                else
                {
                    cntErr++;
                }
                HeMe.Bound(newResult, 0.0, 1.0);
                double distToDest = (xrgbTarget - simObject.SimulateNativeAt(newResult)).Norm();
                // Up to five halvings toward result are made, each kept only while it lowers the
                // native residual.
                for (int iFix = 0; iFix < 5; iFix++)
                {
                    Vector newResultFix = (result + newResult) * 0.5;
                    var restErrorFix = xrgbTarget - simObject.SimulateNativeAt(newResultFix);
                    double distToDestFix = restErrorFix.Norm();
                    if (!(distToDestFix < distToDest))
                    {
                        break;
                    }
                    else
                    {
                        newResult = newResultFix;
                        distToDest = distToDestFix;
                    }
                }
                // A move is taken only if it cuts the residual by more than 1e-5; the next probe
                // steps are then 20% of that move.
                if (distToDest < restError.Norm() - 0.00001)
                {
                    step = (newResult - result)*0.2;
                    HeMe.Bound(step, -0.5, 0.5);
                    result = newResult;
                    var labTry = simObject.SimulateLabAt(result);
                    prevDist = (lab - labTry).Norm();
                    if (prevDist < 0.1)
                    {
                        return prevDist;
                    }
                }
                else
                {
                    // After a rejected move, probe steps are redrawn in 0..0.5 so the next matrix
                    // is estimated at new offsets.
                    for (int iC = 0; iC < step.Length; iC++)
                    {
                        step[iC] = rnd.NextDouble()*0.5;
                    }
                }
                // Running average of the per-iteration Lab distance ratio. From 0.5, one ratio of
                // 20 gives 10.25 and stops the search as diverging.
                startDiv = (startDiv + (prevDist/ distOrig))/2;
                if (startDiv > 10)
                {
                    return double.MaxValue;
                }
                distOrig = prevDist;
            }
            return double.MaxValue;
        }
    }
}
