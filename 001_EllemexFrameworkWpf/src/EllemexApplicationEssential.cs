/*
 * Exposes the current mini application through its public essential interface.
 */
namespace Ellemex.Framework.Wpf
{
    public class EllemexApplicationEssential
    {
        public static IEllemexApplicationEssential Current
        {
            get
            {
                return EllemexMiniApplication.Current;
            }
        }
    }
}
