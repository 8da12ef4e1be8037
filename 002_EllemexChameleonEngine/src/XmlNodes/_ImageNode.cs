/*
 * Declares the empty image element, whose two attributes, image-id and image-source, are both
 * optional when it is parsed.
 */
using System.Xml;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal class _ImageNode : LeafNode
	{
		public static string NodeName = "image";
		protected override string Name { get { return NodeName; } }
		public _ImageNode(XmlReader reader) : base(reader) {
			Attributes.DeclareOptionalAttribute("image-id", false/*xml*/);
			Attributes.DeclareOptionalAttribute("image-source", false/*xml*/);
		} 
	}
}
