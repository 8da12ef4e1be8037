/*
 * Process-wide static slots for the UI thread, its dispatcher, the native callback wrapper and the
 * parser; each stays null until something assigns it.
 */
using System.Threading;
using System.Windows.Threading;
using Ellemex.Chameleon.Engine;

namespace Managed
{
    class GlobalManagedObjects
    {
        public static Thread uithread = null;
        public static Dispatcher dispatcher = null;
        public static NativeCallbackWrapper callback = null;
        public static Parser parser = null;
    }
}
