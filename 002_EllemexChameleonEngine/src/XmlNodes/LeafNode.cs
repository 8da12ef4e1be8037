/*
 * Base for elements that allow no content. Since nothing is read, any child makes the closing-tag
 * check fail.
 */
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal abstract class LeafNode : GenericElement
	{
		public LeafNode(XmlReader reader) : base(reader) { }
		protected override void ProcessContent(Factory factory, NodeAddDelegate adder) { }
	}
}
