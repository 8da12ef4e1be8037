/*
 * Gives framework code the current mini application through its internal interface.
 */
namespace Ellemex.Framework.Wpf
{
    internal class EllemexApplicationEssentialInternal
    {
        public static IEllemexApplicationEssentialInternal Current
        {
            get
            {
                return EllemexMiniApplication.Current;
            }
        }
    }
}
