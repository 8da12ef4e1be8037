/*
 * Owner used when a dialog should have no parent at all.
 */
using System.Windows;

namespace Ellemex.Chameleon.Engine
{
    public class NullDialogOwner : DialogOwner
    {
        // methods
        public void Get(Window target) { }
        public virtual void Release() { }
    }
}
