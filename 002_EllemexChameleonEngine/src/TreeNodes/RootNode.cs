using System.Windows;
using XmlReaderSansNamespace = System.Xml.XmlReader;
using DialogKey = Ellemex.Chameleon.Engine.InterfaceDef.DialogKey;
using ElementKey = Ellemex.Chameleon.Engine.InterfaceDef.ElementKey;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	// A tree that goes under a window, a card, or something else that reminds a window. Supplies common
	// functionality: can be open(ed), can be closed, knows whether it is open, callbacks.
	internal abstract class RootNode : StaticNode
	{
		private readonly DialogCallbacks callbacks;

        private Chrome.DialogFrame frame;
        public FrameworkElement Template => self;
        public bool Active { get; private set; }

        internal RootNode(ElementRegistry registry, FrameworkElement template, DialogCallbacks callbacks) : base(registry, template)
		{
			Active = false;
			// Constructing a root makes it the registry's root, replacing any earlier one.
			registry.root = this;
			this.callbacks = callbacks;
		}

		// ReSharper disable once UnusedParameter.Global
        protected override FrameworkElement GetSelf(FrameworkElement template)
		{
			return template;
		}

        /// <summary>
        /// The frame is opened before it is acquired, so Acquire sees a frame that is already open.
        /// </summary>
        public void Open(Chrome.DialogFrame frame)
		{
			frame.Open();
			Acquire(frame);
		}

		// Must be called when this dialog has been acquired.
		public void NotifyOpened()
		{
			callbacks?.DialogIsOpened();
		}

        public void Acquire(Chrome.DialogFrame frame)
		{
			// Acquiring twice without a Yield in between is an error, so a root holds at most one
			// frame.
			if (Active)
				throw new TreeException("dialog already active");
				
			Active = true;
			this.frame = frame;
			// Active and frame are set before Take, so both are already in place while the frame
			// takes this root.
			frame.Take(this);

            callbacks?.DialogIsAcquired();
		}

		// Once yielded, a dialog is no longer in the complete control of this application. For example, the
		// backing window can be passed to ShowDialog() aftewards, or instance of containing node can be
		// closed externally, etc.
        public Chrome.DialogFrame Yield()
		{
			if (!Active)
				throw new TreeException("dialog is not active");

			// Handlers are told about the yield while the frame is still attached.
			callbacks?.DialogIsYielded();

		    frame.Free();
			Active = false;
		    // The frame is handed to the caller and the field is cleared, so LookupFrame returns
		    // null until the next Acquire.
		    var result = frame;

		    frame = null;
		    return result;
		}

        public void NotifyClosed()
		{
			callbacks?.DialogIsClosed();
		}

        public void Close()
		{
		    // Closing an inactive root does nothing; an active one is yielded first and then its
		    // frame is closed.
		    if (Active)
		        Yield().Close();
		}

        internal Chrome.DialogFrame LookupFrame()
		{
			return frame;
		}

        public string NameHint => attributes.GetStringAttribute("name");
	}
}
