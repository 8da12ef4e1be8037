/*
 * Framework exception, with a fixed message, raised when the license forbids the application to
 * start.
 */
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.Foundation
{
    public class LicenseProhibitsStartException : FrameworkException
    {
        public LicenseProhibitsStartException() : base ("License doesn't allow application start") {}
    }
}
