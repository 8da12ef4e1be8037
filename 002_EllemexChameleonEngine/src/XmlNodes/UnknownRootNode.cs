/*
 * Parsing always throws a parser exception that names the element the reader is on.
 */
using System.Xml;
using Ellemex.Chameleon.Engine.TreeNodes;

namespace Ellemex.Chameleon.Engine.XmlNodes
{
	internal class UnknownRootNode : GenericNode
	{
		public UnknownRootNode(XmlReader reader) : base(reader) { }
		public override void Parse(Factory factory, NodeAddDelegate adder)
		{
			ThrowParserException("unknown root node kind: " + reader.Name);
		}
	}
}
