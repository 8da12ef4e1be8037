/*
 * Builds a WPF ProgressBar from parsed attributes and keeps it in step with later attribute
 * changes. Init parses through CreateReader, then SetupWpfElement creates the bar from 'value' and
 * 'indeterminate' and hands it, wrapped, to the parent adder. UpdateAttribute stores new text and
 * then calls UpdateWpfElement, which parses it and sets the matching bar property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ellemex.Chameleon.Engine.XmlNodes;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	// ReSharper disable once UnusedMember.Global
	internal class ProgressNode : LabelledNode
	{
        /// <summary>
        /// Stays null until SetupWpfElement runs, so updates must come after setup.
        /// </summary>
        private ProgressBar self;

        public ProgressNode(ElementRegistry registry, AttributeChangeCallback callback) : base(registry, callback) { }

        protected override XmlNodes.GenericNode CreateReader(System.Xml.XmlReader reader)
        {
            return new XmlNodes.ProgressNode(reader);
        }

        public override void UpdateWpfElement(string attributeName, string attributeValue)
        {
            switch (attributeName)
            {
                case "value":
                    double val;
                    // Text that fails to parse throws before the bar changes, although
                    // UpdateAttribute has already stored the new text.
                    if (!XmlDouble.ToDouble(attributeValue, out val))
                        throw new ArgumentException("Attribute value `" + attributeValue + "' is not double", nameof(attributeValue));
                    self.Value = val;
                    break;
                case "indeterminate":
                    bool isIndet;
                    if (!XmlBool.ToBool(attributeValue, out isIndet))
                        throw new ArgumentException("Attribute value `" + attributeValue + "' is not bool", nameof(attributeValue));
                    self.IsIndeterminate = isIndet;
                    break;
                default:
                    base.UpdateWpfElement(attributeName, attributeValue);
                    break;
            }
        }

        protected override void SetupWpfElement(NodeAddDelegate add)
		{
			// A progress bar needs a parent to be shown in, so a null adder is an error.
			if (add == null)
                throw new TreeException("adder cannot be null for dynamic content");

            // The range is 0 to 1, so a value of 0.25 shows a quarter-filled bar.
            self = new ProgressBar
            {
                Height = 12.0,
                Minimum = 0.0,
                Maximum = 1.0,
                Value = attributes.GetDoubleAttribute("value"),
                IsIndeterminate = attributes.GetBoolAttribute("indeterminate"),
                VerticalAlignment = VerticalAlignment.Center
            };

            add(Wrap(self), this);
		}
	}
}
