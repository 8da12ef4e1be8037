/*
 * Color transformations share one interface that maps a Color to a Color. The saturation and
 * brightness stages pass a stored factor to Color helper methods. The matrix stage applies a 3×3
 * matrix to RGB values centred on mid-gray. The composite feeds each stage's output into the next.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Ellemex.Framework.Foundation
{
    public class MultiplySaturationTransformation : IColorTransformation
    {
        private double factor;

        public MultiplySaturationTransformation(double factor)
        {
            this.factor = factor;
        }

        public Color Transform(Color input)
        {
            return input.MultiplySaturation(factor);
        }
    }

    public class MultiplyBrightnessTransformation : IColorTransformation
    {
        private double factor;

        public MultiplyBrightnessTransformation(double factor)
        {
            this.factor = factor;
        }

        public Color Transform(Color input)
        {
            return input.MultiplyBrightness(factor);
        }
    }

    public class MatrixMultiplicationInRgbTransformation : IColorTransformation
    {
        private Matrix3D matrix;

        public MatrixMultiplicationInRgbTransformation(Matrix3D matrix)
        {
            this.matrix = matrix;
        }

        public Color Transform(Color input)
        {
            // Each channel is shifted so 127 becomes the origin, so the matrix scales or rotates
            // around mid-gray rather than black. For example, R=200 becomes 73.
            Vector3D src = new Vector3D(input.R - 127, input.G - 127, input.B - 127);
            Vector3D dest = matrix.Multiply(src);

            for (int i = 0; i < 3; i++)
            {
                // The channel is shifted back and clamped to 0..255, because the product can leave
                // byte range. With a matrix that doubles red, 73 becomes 146, then 273, which is
                // clamped to 255.
                dest[i] += 127.0;

                if (dest[i] > 255)
                {
                    dest[i] = 255.0;
                }
                else if (dest[i] < 0)
                {
                    dest[i] = 0.0;
                }
            }

            // The casts truncate, so 254.9 becomes 254. The input's alpha is dropped and the
            // result is opaque.
            return Color.FromArgb((int)(dest[0]), (int)(dest[1]), (int)(dest[2]));
        }
    }

    public class ComposedColorTransformation : IColorTransformation
    {
        private List<IColorTransformation> transformations
            = new List<IColorTransformation>();

        public void AddTransformation(IColorTransformation ct)
        {
            transformations.Add(ct);
        }

        public void Clear()
        {
            transformations.Clear();
        }

        public Color Transform(Color input)
        {
            Color tmp = input;

            // Stages run in the order they were added. With no stages the input comes back
            // unchanged.
            foreach (IColorTransformation transformation in transformations)
            {
                tmp = transformation.Transform(tmp);
            }

            return tmp;
        }
    }
}
