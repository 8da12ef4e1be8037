using System;
using Ellemex.Chameleon.Engine.InterfaceDef;

namespace Managed
{
    /// <summary>
    /// The engine's GlobalCallback: every notification goes on to the host's callback functions.
    /// </summary>
    class NativeCallbackWrapper : GlobalCallback
    {
        private readonly DialogCallback host;

        public NativeCallbackWrapper(DialogCallback host)
        {
            this.host = host;
        }

        public bool ButtonActivated(DialogKey key, ElementKey ekey) { return host.ButtonActivated(key, ekey); }
        public bool ActionInitiated(DialogKey key, ElementKey ekey) { return host.ActionInitiated(key, ekey); }
        public bool AttributeChanged(DialogKey key, ElementKey ekey, string attributeName, string attributeValue) { return host.AttributeChanged(key, ekey, attributeName, attributeValue); }
        public bool LinkNavigationRequested(DialogKey key, string href) { return host.LinkNavigationRequested(key, href); }
        public bool CloseRequested(DialogKey key) { return host.CloseRequested(key); }
        public bool DialogOpened(DialogKey key) { return host.DialogOpened(key); }
        public bool DialogClosed(DialogKey key) { return host.DialogClosed(key); }
        public bool DialogAcquired(DialogKey key) { return host.DialogAcquired(key); }
        public bool DialogYielded(DialogKey key) { return host.DialogYielded(key); }
    }

    /// <summary>
    /// One host call on its way to the UI thread, and what it returned or threw.
    /// </summary>
    class DataCarrier
    {
        public Func<object> Call;
        public object Result;
        public Exception Error;
    }
}
