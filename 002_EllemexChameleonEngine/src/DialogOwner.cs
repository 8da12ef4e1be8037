/*
 * Contract for objects that parent a WPF dialog window and later release it.
 */
using System.Windows;

namespace Ellemex.Chameleon.Engine
{
    public interface DialogOwner
    {
        void Get(Window target);
        void Release();
    }
}
