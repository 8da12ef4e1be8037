/*
 * Builds a TextBox for an edit element, wraps it through the labelled base class and reports its
 * text to the attribute callback on every change. UpdateWpfElement sets the text from outside, and
 * other attributes go to the base class.
 */
using System;
using System.Windows.Controls;
using System.Xml;

using Ellemex.Chameleon.Engine.InterfaceDef;


namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal class EditNode : LabelledNode
    {
        TextBox textbox;

        public EditNode(ElementRegistry registry, AttributeChangeCallback callback)
            : base(registry, callback)
        {
            Vertical = false;
        }

        protected override XmlNodes.GenericNode CreateReader(System.Xml.XmlReader reader)
        {
            return new XmlNodes.EditNode(reader);
        }

        public override void UpdateWpfElement(string attributeName, string attributeValue)
        {
            if (attributeName == "text")
            {
                // Setting Text raises TextChanged, so text set this way is also reported through
                // the callback.
                textbox.Text = attributeValue;
            }
            else
            {
                base.UpdateWpfElement(attributeName, attributeValue);
            }
        }

        protected override void SetupWpfElement(NodeAddDelegate add)
        {
            // Both the adder and the callback are checked before the textbox exists, so a failing
            // check builds nothing.
            if (null == add)
            {
                throw new TreeException("adder cannot be null for dynamic content");
            }

            ElementKey ekey = GetObligatoryKey("edit");

            if (null == callback)
            {
                throw new ArgumentException("edit `" + ekey +
                                            "' requires a callback to be passed");
            }

            textbox = new TextBox
            {
                Text = attributes.GetStringAttribute("text")
            };

            // Wired after the initial text is set, so only later changes are reported, and each
            // report carries the whole text rather than the change.
            textbox.TextChanged += (o, s) => callback(ekey, "text", textbox.Text);

            add(Wrap(textbox), this);
        }
    }
}
