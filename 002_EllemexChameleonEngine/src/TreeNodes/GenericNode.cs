using System;
using System.Windows;
using Ellemex.Chameleon.Engine.XmlNodes;
using Ellemex.Chameleon.Engine.XmlNodes.Formatting;
using ElementKey = Ellemex.Chameleon.Engine.InterfaceDef.ElementKey;
using XmlReaderSansNamespace = System.Xml.XmlReader;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	// Tree node is one that holds a WPF element that can be inserted into the WPF tree (in other words,
	// which has FrameworkElement-derived base). In engine's terminology, all LabelledNodes are tree nodes,
	// but not vice versa, because some statically-typed elements don't have UI representation (and don't
	// reside in the WPF tree because of the way Chameleon works) but nevertheless need the .Adder.

	// Syntax parsing (constructor) operates on XmlNodes, while layout, run-time property modifications, all
	// that operate on WPF-based tree nodes, which must derive from GenericNode.

	// Instances of this class are also contained by XmlNode instances, unless they are part of a StyleNode,
	// which does not actually constitute a node in WPF sense. XmlNode uses Init() and ExecuteDelayed() methods.
	internal abstract class GenericNode : ExceptionSource
	{
	    protected ElementRegistry registry;
        protected Attributes attributes;

        protected abstract XmlNodes.GenericNode CreateReader(XmlReaderSansNamespace reader);

        public GenericNode(ElementRegistry registry)
		{
			this.registry = registry;
		}

		/// <summary>
		/// The default null adder means children of this node cannot insert WPF elements into it.
		/// </summary>
		protected virtual NodeAddDelegate Adder => null;

        public void Init(XmlReaderSansNamespace reader, NodeAddDelegate parentAdder, Factory factory)
		{
			// Attributes are detached from the parser only after children have been parsed with
			// this node's own Adder.
			var node = CreateReader(reader);
		    node.Parse(factory, Adder);
			attributes = node.DetachAttributes();
		    string key = attributes.GetStringAttribute("key");
            // A node is registered by key before its element is created, so anything looking it up
            // first finds it without a WPF element.
            if (key != null)
                registry.RegisterElement(new ElementKey(key), this);

            SetupWpfElement(parentAdder);
		}

		public string ReadAttribute(string attributeName)
		{
			return attributes.GetUntypedAttribute(attributeName);
		}

		public void UpdateAttribute(string attributeName, string attributeValue)
		{
			// The stored attribute changes before the element, so ReadAttribute already returns
			// the new value during the update.
			attributes.ModifyUntypedAttribute(attributeName, attributeValue);
			UpdateWpfElement(attributeName, attributeValue);
		}

        public virtual void UpdateWpfElement(string attributeName, string attributeValue) { }

        protected virtual void SetupWpfElement(NodeAddDelegate add) { }

        // ReSharper disable once UnusedParameter.Global
        protected ElementKey GetObligatoryKey(string name)
		{
			string key = attributes.GetStringAttribute("key");
			// Unlike Init, a missing key here throws instead of skipping registration.
			if (key == null)
                throw new ArgumentException(name + " must have a key");
			return new ElementKey(key);
		}
	}
}
