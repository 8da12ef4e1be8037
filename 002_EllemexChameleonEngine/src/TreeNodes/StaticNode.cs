using System.Windows;
using XmlReaderSansNamespace = System.Xml.XmlReader;
using ElementKey = Ellemex.Chameleon.Engine.InterfaceDef.ElementKey;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	// Statically-placed in the tree nodes (as opposed to windows and dialogs) whose WPF elements do not
	// normally change their place inside the tree.
	internal abstract class StaticNode : GenericNode
	{
        /// <summary>
        /// Subclasses choose the element through GetSelf; RootNode uses the template itself.
        /// </summary>
        protected FrameworkElement self;

		protected abstract FrameworkElement GetSelf(FrameworkElement template);

        public StaticNode(ElementRegistry registry, FrameworkElement template) : base(registry)
		{
			// This virtual call runs before the derived constructor body, so GetSelf must not
			// depend on derived fields.
			self = GetSelf(template);
		}
	}
}
