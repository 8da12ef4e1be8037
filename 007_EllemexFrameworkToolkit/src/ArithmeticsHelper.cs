/*
 * Converts bytes to binary megabytes; 1,572,864 bytes gives 1.5.
 */
namespace Ellemex.Framework.Toolkit
{
    public static class ArithmeticsHelper
    {
        public static double GetAsMegabytes(long bytes)
        {
            return bytes / (1024.0 * 1024.0);
        }
    }
}
