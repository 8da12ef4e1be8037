using Ellemex.Chameleon.Engine.InterfaceDef;
using Ellemex.Chameleon.Engine.XmlNodes;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	internal abstract class ActiveNode : GenericNode
	{
		protected AttributeChangeCallback callback;

		public ActiveNode(ElementRegistry registry, AttributeChangeCallback callback)
			: base(registry)
		{
			// Store the new value in this node's attributes before forwarding it. Inside the
			// lambda, callback is the parameter, so it does not call itself. A null callback stays
			// null, so the nodes that need one can refuse it.
			if (callback != null)
				this.callback = (id, attr, value) => {
					attributes.SetUntypedAttribute(attr, value);
					callback(id, attr, value);
				};
		}
	}
}
