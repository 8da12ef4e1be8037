/*
 * Get attaches a dialog window to an owner; Release detaches it.
 */
using System.Windows;

namespace Ellemex.Chameleon.Engine.Chrome
{
    public interface DialogOwner
    {
        void Get(Window target);
        void Release();
    }
}
