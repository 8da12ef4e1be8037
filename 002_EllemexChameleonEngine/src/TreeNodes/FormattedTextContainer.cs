/*
 * Collects the inline text of child nodes and inserts it into an element chosen by the subclass.
 * Children arrive through AddFragment, which stores each child's FormattedText in order.
 * SetupWpfElement then passes every stored inline to InternalAdd and registers this node with add,
 * passing no UI element of its own.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

using Ellemex.Chameleon.Engine.InterfaceDef;


namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal abstract class FormattedTextContainer : GenericNode
    {
        List<Inline> fragments = new List<Inline>();

        public FormattedTextContainer(ElementRegistry registry)
            : base(registry)
        {
        }

        public delegate void InternalAdderDelegate(Inline fragment);

        /// <summary>
        /// Supplied by the subclass, and receives each fragment in the order the children were
        /// added.
        /// </summary>
        protected abstract InternalAdderDelegate InternalAdd { get; }

        protected override NodeAddDelegate Adder { get { return AddFragment; } }

        protected override void SetupWpfElement(NodeAddDelegate add)
        {
            InsertFragments();
            add(null, this);
        }

        protected void InsertFragments()
        {
            if (fragments.Count > 0)
            {
                foreach (Inline inl in fragments)
                {
                    InternalAdd(inl);
                }
            }
        }

        int AddFragment(UIElement element, GenericNode node)
        {
            // Every child must be a FormattedTextNode; the returned value is the fragment's index,
            // starting at 0 for the first.
            Inline inl = ((FormattedTextNode)node).FormattedText;
            fragments.Add(inl);
            return fragments.Count - 1;
        }
    }
}
