using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Eto.Forms;
using MathNet.Numerics.LinearAlgebra;

namespace WelviMex.Basic
{
    /// <summary>
    /// Small helpers: vectors, clamping, arrays, paths, polygons, deep copies and the exception
    /// message box. Several are called as extension methods.
    /// </summary>
    public static class HeMe
    {
        #region vectors

        public static Vector NewVect3(double v0, double v1, double v2)
        {
            return new Vector(new double[] { v0, v1, v2 });
        }

        public static Vector NewVect2(double v0, double v1)
        {
            return new Vector(new double[] { v0, v1 });
        }

        public static Vector CreateVectFromArray(int[] values)
        {
            return new Vector(values.Select(i => (double)i).ToArray());
        }

        /// <summary>
        /// Matrix times column vector.
        /// </summary>
        public static Vector MultiplyV(Matrix m, Vector v)
        {
            Vector result = new Vector(m.RowCount);
            for (int i = 0; i < m.RowCount; i++)
            {
                double sum = 0;
                for (int j = 0; j < v.Length; j++)
                    sum += m[i, j] * v[j];
                result[i] = sum;
            }
            return result;
        }

        /// <summary>
        /// Copies source[i] into target[i] for every i of source; a longer target keeps its other
        /// elements (e.g. the K of a CMYK vector filled from a CMY vector).
        /// </summary>
        public static void SetInPlace(Vector target, Vector source)
        {
            for (int i = 0; i < source.Length; i++)
                target[i] = source[i];
        }

        /// <summary>
        /// Clamps every element of v in place.
        /// </summary>
        public static void Bound(Vector v, double min, double max)
        {
            for (int i = 0; i < v.Length; i++)
                v[i] = Bound(v[i], min, max);
        }

        /// <summary>
        /// Moves an RGB vector that lies outside 0..1 in place along the line towards the grey of
        /// its mean value (clamped to 0..1) until it lies inside: hue is kept, chroma is reduced.
        /// A vector already inside is left unchanged.
        /// </summary>
        public static void ProjectVector01(Vector v)
        {
            double grey = Bound(v.Sum() / v.Length, 0.0, 1.0);
            double t = 1.0;
            for (int i = 0; i < v.Length; i++)
            {
                double d = v[i] - grey;
                if (v[i] > 1.0)
                    t = Math.Min(t, (1.0 - grey) / d);
                else if (v[i] < 0.0)
                    t = Math.Min(t, (0.0 - grey) / d);
            }
            for (int i = 0; i < v.Length; i++)
                v[i] = grey + (v[i] - grey) * t;
        }

        public static string ToStringPlain(Vector v)
        {
            if (v == null)
                return "";
            return string.Join("\t", v.Select(d => d.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Point in polygon (2-D, first two elements) by counting edge crossings of a ray to +x.
        /// </summary>
        public static bool IsInsidePolygon(this Vector point, Vector[] polygon)
        {
            bool inside = false;
            double x = point[0];
            double y = point[1];
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                double xi = polygon[i][0], yi = polygon[i][1];
                double xj = polygon[j][0], yj = polygon[j][1];
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi)
                    inside = !inside;
            }
            return inside;
        }

        /// <summary>
        /// Cuts the scan line y with the polygon edges; xStart/xEnd receive the smallest and largest
        /// x where the line meets the outline (the inside span for a convex polygon). Returns false
        /// if the line misses the polygon.
        /// </summary>
        public static bool Intersects(Vector[] polygon, int y, ref double xStart, ref double xEnd)
        {
            bool found = false;
            double min = double.MaxValue;
            double max = double.MinValue;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                double xi = polygon[i][0], yi = polygon[i][1];
                double xj = polygon[j][0], yj = polygon[j][1];
                if (y < Math.Min(yi, yj) || y > Math.Max(yi, yj))
                    continue;
                if (yi == yj)
                {
                    min = Math.Min(min, Math.Min(xi, xj));
                    max = Math.Max(max, Math.Max(xi, xj));
                }
                else
                {
                    double x = xi + (y - yi) * (xj - xi) / (yj - yi);
                    min = Math.Min(min, x);
                    max = Math.Max(max, x);
                }
                found = true;
            }
            if (found)
            {
                xStart = min;
                xEnd = max;
            }
            return found;
        }

        #endregion

        #region numbers and arrays

        public static int Bound(this int v, int min, int max)
        {
            return Math.Max(min, Math.Min(max, v));
        }

        public static double Bound(this double v, double min, double max)
        {
            return Math.Max(min, Math.Min(max, v));
        }

        public static float Bound(this float v, float min, float max)
        {
            return Math.Max(min, Math.Min(max, v));
        }

        /// <summary>
        /// Element-wise a - b.
        /// </summary>
        public static int[] Sub(int[] a, int[] b)
        {
            int[] result = new int[a.Length];
            for (int i = 0; i < a.Length; i++)
                result[i] = a[i] - b[i];
            return result;
        }

        /// <summary>
        /// Element-wise a + b.
        /// </summary>
        public static int[] Add(int[] a, int[] b)
        {
            int[] result = new int[a.Length];
            for (int i = 0; i < a.Length; i++)
                result[i] = a[i] + b[i];
            return result;
        }

        public static int LengthOrZero(this Array array)
        {
            return array == null ? 0 : array.Length;
        }

        public static byte[] StreamToArray(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        #endregion

        #region object copies and comparison

        /// <summary>
        /// Deep copy through BinaryFormatter, the serialisation the documents use; the object
        /// graph must be [Serializable].
        /// </summary>
        public static object DeepObjectCopy(this object obj)
        {
            if (obj == null)
                return null;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, obj);
                stream.Position = 0;
                return formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Value comparison: arrays element by element, other objects by their BinaryFormatter
        /// bytes.
        /// </summary>
        public static bool ValueEqual(this object a, object b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null)
                return false;
            if (a is byte[] bytesA && b is byte[] bytesB)
                return bytesA.AsSpan().SequenceEqual(bytesB);
            if (a is Array arrayA && b is Array arrayB)
            {
                if (arrayA.Length != arrayB.Length)
                    return false;
                for (int i = 0; i < arrayA.Length; i++)
                {
                    if (!ValueEqual(arrayA.GetValue(i), arrayB.GetValue(i)))
                        return false;
                }
                return true;
            }
            if (a.Equals(b))
                return true;
            if (a.GetType().IsValueType || a is string || a.GetType() != b.GetType())
                return false;
            using (MemoryStream streamA = new MemoryStream())
            using (MemoryStream streamB = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(streamA, a);
                formatter.Serialize(streamB, b);
                return ValueEqual(streamA.ToArray(), streamB.ToArray());
            }
        }

        #endregion

        #region strings, files, messages

        public static string StripZeroTrailing(string s)
        {
            return s?.TrimEnd('\0');
        }

        public static string Left(string s, int length)
        {
            return s.Length <= length ? s : s.Substring(0, length);
        }

        /// <summary>
        /// Shortens a path longer than maxLength to "..." plus its end, cut at a folder separator
        /// where possible, so the file name stays readable.
        /// </summary>
        public static string ShortenPath(string path, int maxLength)
        {
            if (path == null || path.Length <= maxLength)
                return path;
            if (maxLength <= 3)
                return path.Substring(path.Length - maxLength);
            string tail = path.Substring(path.Length - (maxLength - 3));
            int sep = tail.IndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
            if (sep > 0)
                tail = tail.Substring(sep);
            return "..." + tail;
        }

        public static void EnsureDirectory(string dirPath)
        {
            // A path that cannot be created is left missing; callers check again and fall back.
            if (!string.IsNullOrEmpty(dirPath) && !Directory.Exists(dirPath))
                Directory.CreateDirectory(dirPath);
        }

        public static void EnsureFolderInFileNamePath(string filePath)
        {
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir))
                EnsureDirectory(dir);
        }

        public static string GetSpecialFolderPathShowExMB(Environment.SpecialFolder folder)
        {
            try
            {
                return Environment.GetFolderPath(folder);
            }
            catch (Exception ex)
            {
                ex.ExceptionMessageBox();
                return null;
            }
        }

        /// <summary>
        /// Shows an error message box with the message (if any) and the exception's message.
        /// </summary>
        public static void ExceptionMessageBox(this Exception ex, string message = null, string caption = null)
        {
            string text = string.IsNullOrEmpty(message) ? ex.Message : message + Environment.NewLine + ex.Message;
            MessageBox.Show(text, caption ?? Properties.Resources.Error_colymp_Error, MessageBoxType.Error);
        }

        #endregion
    }
}
