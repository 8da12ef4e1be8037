using ElementKey = Ellemex.Chameleon.Engine.InterfaceDef.ElementKey;
using DialogKey = Ellemex.Chameleon.Engine.InterfaceDef.DialogKey;
using GlobalCallback = Ellemex.Chameleon.Engine.InterfaceDef.GlobalCallback;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	// Aggregate callback interface for both dialogs and windows. Passed to dialog constructors, and then
	// WindowRootNode or DialogRootNodeBase, which calls either the dialog-specific notifications or
	// window-specific notification, as well as this notifications.
	internal class DialogCallbacks
    {
        /// <summary>
        /// With no handler set, every notification is silently dropped.
        /// </summary>
        private readonly GlobalCallback callback;
        /// <summary>
        /// The dialog key is assigned after construction and is passed with every notification sent
        /// to the handler.
        /// </summary>
        internal DialogKey key;

		public DialogCallbacks(GlobalCallback callback)
		{
			this.callback = callback;
		}

		public void AttributeChanged(ElementKey ekey, string attr, string value)
		{
            callback?.AttributeChanged(key, ekey, attr, value);
		}

		public void ButtonActivated(ElementKey ekey)
		{
		    callback?.ButtonActivated(key, ekey);
		}

		public void ActionInitiated(ElementKey ekey)
		{
		    callback?.ActionInitiated(key, ekey);
		}

        public void NavigateRequested(string href)
		{
            callback?.LinkNavigationRequested(key, href);
		}

		// Invoked by Esc in licensing dialog or when main window is closed.
		public void CloseRequested()
		{
            callback?.CloseRequested(key);
		}

        public void DialogIsOpened()
		{
            callback?.DialogOpened(key);
		}

        public void DialogIsClosed()
		{
		    callback?.DialogClosed(key);
		}

        public void DialogIsAcquired()
		{
            callback?.DialogAcquired(key);
		}

        public void DialogIsYielded()
		{
            callback?.DialogYielded(key);
		}
	}
}
