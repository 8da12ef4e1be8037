/*
 * A single operation mapping one input colour to an output colour.
 */
using System.Drawing;

namespace Ellemex.Framework.Foundation
{
    public interface IColorTransformation
    {
        Color Transform(Color input);
    }
}
