/*
 * Builds a StandardButton from a button element's attributes and keeps it in step with later
 * attribute changes. SetupWpfElement creates the button and its image helper, applies the style
 * and text, then requires a callback and wires Click to report the element key. UpdateWpfElement
 * handles enabled, text, style, image-id and image-source itself and passes any other attribute to
 * the base class. It relies on SetupWpfElement having already created self and ih.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Ellemex.Chameleon.Engine.Chrome;
using Ellemex.Chameleon.Engine.CustomControls;
using Ellemex.Chameleon.Engine.InterfaceDef;
using Ellemex.Chameleon.Engine.XmlNodes;


namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal class ButtonNode : GenericNode
    {
        /// <summary>
        /// Invoked with the button's key on each click, and it must be non-null by the time
        /// SetupWpfElement runs.
        /// </summary>
        ClickCallback clicked;

        StandardButton self;

        /// <summary>
        /// Owns image display for self and is created in SetupWpfElement from the attributes and
        /// the root template.
        /// </summary>
        StandardButtonImageHelper ih;

        public ButtonNode(ElementRegistry registry, ClickCallback clicked)
            : base(registry)
        {
            this.clicked = clicked;
        }

        protected override XmlNodes.GenericNode CreateReader(System.Xml.XmlReader reader)
        {
            return new XmlNodes.ButtonNode(reader);
        }

        public override void UpdateWpfElement(string attributeName, string attributeValue)
        {
            if (attributeName == "enabled")
            {
                bool enabled;

                // XmlBool.ToBool reports failure only through its return value, so an unparsable
                // value is turned into an ArgumentException here and never reaches IsEnabled.
                if (!XmlBool.ToBool(attributeValue, out enabled))
                {
                    throw new ArgumentException("Attribute value `" + attributeValue +
                                                "'is not boolean", "attributeValue");
                }

                self.IsEnabled = enabled;
            }
            else if (attributeName == "text")
            {
                SetText(attributeValue);
            }
            else if (attributeName == "style")
            {
                SetStyle(attributeValue);
            }
            else if (attributeName == "image-id")
            {
                // An empty or missing value hides the image instead of passing an empty id to the
                // helper, and image-source below follows the same rule.
                if (string.IsNullOrEmpty(attributeValue))
                {
                    ih.HideImage();
                }
                else
                {
                    ih.SetImageId(attributeValue);
                }
            }
            else if (attributeName == "image-source")
            {
                if (string.IsNullOrEmpty(attributeValue))
                {
                    ih.HideImage();
                }
                else
                {
                    ih.SetImageSource(attributeValue);
                }
            }
            else
            {
                base.UpdateWpfElement(attributeName, attributeValue);
            }
        }

        protected override void SetupWpfElement(NodeAddDelegate add)
        {
            string text = attributes.GetStringAttribute("text");
            string styleName = attributes.GetStringAttribute("style");
            
            // IsDefault makes WPF activate this button when Enter is pressed in its window; the
            // margin is fixed and not taken from attributes.
            self = new StandardButton
            {
                IsEnabled = attributes.GetBoolAttribute("enabled"),
                IsDefault = attributes.GetBoolAttribute("default"),
                Margin = new Thickness(10, 20, 0, 20)
            };

            ih = new StandardButtonImageHelper(attributes, registry.root.Template, self);


            SetStyle(styleName);
            SetText(text);

            // The key is resolved once and captured by the Click handler, so every click reports
            // the same key.
            ElementKey ekey = GetObligatoryKey("button");

            // This check comes after the button is built but before Click is wired and the button
            // is handed to add, so a missing callback leaves nothing attached to the tree.
            if (null == clicked)
            {
                throw new ArgumentException("button `" + ekey +
                                            "' requires a callback to be passed");
            }

            self.Click += (o, s) => clicked(ekey);

            add(self, this);
        }

        void SetStyle(string style)
        {
            // Maps the style to a grid column: decoration-right gives 2, while decoration-left and
            // any other value, including null, give 0.
            int col =
                 (style == "decoration-left")  ? 0
               : (style == "decoration-right") ? 2
               :                                 0;

            // Skips the column change while no button exists yet.
            if (null != self)
            {
                self.setColumnToGrid(col);
            }
        }

        void SetText(string text)
        {
            self.setText(text);
        }
    }
}
