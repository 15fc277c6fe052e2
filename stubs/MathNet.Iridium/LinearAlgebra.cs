// Stand-in for Math.NET Iridium's non-generic MathNet.Numerics.LinearAlgebra Vector, Matrix and
// LUDecomposition: only the members the program calls, with real arithmetic. Vector and Matrix
// are [Serializable] (BinaryFormatter documents and deep copies) and keep only their data fields.
using System;
using System.Collections;
using System.Collections.Generic;

namespace MathNet.Numerics.LinearAlgebra
{
    [Serializable]
    public class Vector : IEnumerable<double>
    {
        readonly double[] data;

        public Vector(int n) { data = new double[n]; }
        // No (int, int) overload on purpose: new Vector(3, 1) means "filled with 1".
        public Vector(int n, double value) { data = new double[n]; Array.Fill(data, value); }
        // Wraps the array, no copy.
        public Vector(double[] components) { data = components; }

        public int Length => data.Length;
        public double this[int i] { get => data[i]; set => data[i] = value; }

        public Vector Clone() => new Vector((double[])data.Clone());

        public double Norm()
        {
            double s = 0;
            foreach (double d in data)
                s += d * d;
            return Math.Sqrt(s);
        }

        public Vector Scale(double f) => this * f;
        public void ScaleInplace(double f) { for (int i = 0; i < data.Length; i++) data[i] *= f; }
        public void AddInplace(Vector b) { CheckLength(b); for (int i = 0; i < data.Length; i++) data[i] += b.data[i]; }
        public void AddInplace(double d) { for (int i = 0; i < data.Length; i++) data[i] += d; }
        public void SubtractInplace(double d) { for (int i = 0; i < data.Length; i++) data[i] -= d; }
        public Vector ArrayDivide(Vector b) => Map(b, (x, y) => x / y);
        public void ArrayMultiplyInplace(Vector b) { CheckLength(b); for (int i = 0; i < data.Length; i++) data[i] *= b.data[i]; }

        public static Vector CrossProduct(Vector u, Vector v)
        {
            if (u.Length != 3 || v.Length != 3)
                throw new ArgumentException("The cross product needs two 3-vectors.");
            return new Vector(new[] { u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0] });
        }

        public static Vector operator +(Vector a, Vector b) => a.Map(b, (x, y) => x + y);
        public static Vector operator -(Vector a, Vector b) => a.Map(b, (x, y) => x - y);
        public static Vector operator -(Vector a, double d) => a.Map(x => x - d);
        public static Vector operator *(Vector a, double f) => a.Map(x => x * f);
        public static Vector operator *(double f, Vector a) => a.Map(x => x * f);
        public static Vector operator /(Vector a, double f) => a.Map(x => x / f);

        // Dot product.
        public static double operator *(Vector a, Vector b)
        {
            a.CheckLength(b);
            double s = 0;
            for (int i = 0; i < a.data.Length; i++)
                s += a.data[i] * b.data[i];
            return s;
        }

        // Returns the internal array.
        public static implicit operator double[](Vector v) => v?.data;

        public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)data).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => data.GetEnumerator();

        Vector Map(Func<double, double> f)
        {
            var r = new double[data.Length];
            for (int i = 0; i < r.Length; i++)
                r[i] = f(data[i]);
            return new Vector(r);
        }

        Vector Map(Vector b, Func<double, double, double> f)
        {
            CheckLength(b);
            var r = new double[data.Length];
            for (int i = 0; i < r.Length; i++)
                r[i] = f(data[i], b.data[i]);
            return new Vector(r);
        }

        void CheckLength(Vector b)
        {
            if (b.data.Length != data.Length)
                throw new ArgumentException("Vector lengths differ.");
        }
    }

    [Serializable]
    public class Matrix
    {
        readonly double[][] data;

        // Wraps the rows, no copy.
        public Matrix(double[][] rows) { data = rows; }

        // m x n zeros.
        public Matrix(int m, int n)
        {
            data = new double[m][];
            for (int i = 0; i < m; i++)
                data[i] = new double[n];
        }

        // m x m with diag on the diagonal.
        public Matrix(int m, double diag) : this(m, m)
        {
            for (int i = 0; i < m; i++)
                data[i][i] = diag;
        }

        public int RowCount => data.Length;
        public int ColumnCount => data.Length == 0 ? 0 : data[0].Length;
        public double this[int i, int j] { get => data[i][j]; set => data[i][j] = value; }

        public void SetColumnVector(Vector v, int j)
        {
            if (v.Length != RowCount)
                throw new ArgumentException("Vector length differs from the row count.");
            for (int i = 0; i < RowCount; i++)
                data[i][j] = v[i];
        }

        public Vector GetColumnVector(int j)
        {
            var r = new Vector(RowCount);
            for (int i = 0; i < RowCount; i++)
                r[i] = data[i][j];
            return r;
        }

        public LUDecomposition LUDecomposition => new LUDecomposition(this);

        // Solves this * X = b.
        public Matrix Solve(Matrix b) => LUDecomposition.Solve(b);
    }

    // LU decomposition with partial pivoting (Doolittle, rows swapped by the largest pivot).
    public class LUDecomposition
    {
        readonly double[][] lu;
        readonly int[] piv;
        readonly int n;

        public LUDecomposition(Matrix a)
        {
            // A non-square matrix throws here, unlike Iridium's LUDecomposition, which, like
            // JAMA's, also factors rectangular m x n matrices.
            if (a.RowCount != a.ColumnCount)
                throw new ArgumentException("The LU decomposition here needs a square matrix.");
            n = a.RowCount;
            lu = new double[n][];
            piv = new int[n];
            for (int i = 0; i < n; i++)
            {
                lu[i] = new double[n];
                for (int j = 0; j < n; j++)
                    lu[i][j] = a[i, j];
                piv[i] = i;
            }
            for (int k = 0; k < n; k++)
            {
                int p = k;
                for (int i = k + 1; i < n; i++)
                    if (Math.Abs(lu[i][k]) > Math.Abs(lu[p][k]))
                        p = i;
                if (p != k)
                {
                    (lu[p], lu[k]) = (lu[k], lu[p]);
                    (piv[p], piv[k]) = (piv[k], piv[p]);
                }
                if (lu[k][k] == 0)
                    continue;
                for (int i = k + 1; i < n; i++)
                {
                    lu[i][k] /= lu[k][k];
                    for (int j = k + 1; j < n; j++)
                        lu[i][j] -= lu[i][k] * lu[k][j];
                }
            }
        }

        public bool IsNonSingular
        {
            get
            {
                for (int k = 0; k < n; k++)
                    if (lu[k][k] == 0)
                        return false;
                return true;
            }
        }

        public Matrix Solve(Matrix b)
        {
            if (b.RowCount != n)
                throw new ArgumentException("Row counts differ.");
            if (!IsNonSingular)
                throw new InvalidOperationException("Matrix is singular.");
            int cols = b.ColumnCount;
            var x = new Matrix(n, cols);
            for (int c = 0; c < cols; c++)
            {
                var y = new double[n];
                for (int i = 0; i < n; i++)
                {
                    double s = b[piv[i], c];
                    for (int j = 0; j < i; j++)
                        s -= lu[i][j] * y[j];
                    y[i] = s;
                }
                for (int i = n - 1; i >= 0; i--)
                {
                    double s = y[i];
                    for (int j = i + 1; j < n; j++)
                        s -= lu[i][j] * x[j, c];
                    x[i, c] = s / lu[i][i];
                }
            }
            return x;
        }
    }
}
