/*
 * Builds a mini application from the given policy and returns it as the public essential
 * interface.
 */
using Ellemex.Framework.Toolkit;


namespace Ellemex.Framework.Wpf
{
    public class EllemexApplicationEssentialFactory
    {
        public static IEllemexApplicationEssential CreateMiniApplication(IApplicationPolicy policy)
        {
            return EllemexMiniApplication.Create(policy);
        }
    }
}
