/*
 * Holds a 3x3 array of doubles and multiplies it by three-component vectors.
 */
namespace Ellemex.Framework.Foundation
{
    /// <summary>
    /// A 3x3 matrix, given row by row.
    /// </summary>
    public class Matrix3D
    {
        private readonly double[,] m;

        public Matrix3D(double[,] rows)
        {
            // The array is kept, not copied, so later changes to it alter the matrix; it needs at
            // least 3x3 entries.
            m = rows;
        }

        public Vector3D Multiply(Vector3D v)
        {
            Vector3D result = new Vector3D(0, 0, 0);
            // Result component i is row i dotted with v, so the vector is treated as a column.
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    result[i] += m[i, j] * v[j];
            return result;
        }
    }

    public class Vector3D
    {
        private readonly double[] v;

        public Vector3D(double x, double y, double z)
        {
            v = new[] { x, y, z };
        }

        public double this[int i]
        {
            get { return v[i]; }
            set { v[i] = value; }
        }
    }
}
