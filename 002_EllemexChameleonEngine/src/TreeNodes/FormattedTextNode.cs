/*
 * Base for inline formatting nodes: setup first creates the subclass's WPF inline, then runs the
 * base setup, which adds children into its Inlines, so the inline must be a Span.
 */
using System.Windows.Documents;
using System.Windows.Media;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	internal abstract class FormattedTextNode : FormattedTextContainer
	{
		protected abstract Inline CreateWpfContainer();

		public Inline FormattedText { get; protected set; }

		public FormattedTextNode(ElementRegistry registry) : base(registry) { }

		protected override InternalAdderDelegate InternalAdd
		{
			get { return (FormattedText as Span).Inlines.Add; }
		}

		protected override void SetupWpfElement(NodeAddDelegate add)
		{
			FormattedText = CreateWpfContainer();
			base.SetupWpfElement(add);
		}
	}
}
