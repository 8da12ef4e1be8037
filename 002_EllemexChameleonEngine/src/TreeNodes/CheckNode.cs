/*
 * Builds a WPF CheckBox for a check element and reports every state change to the attribute
 * callback as a state attribute. SetupWpfElement reads the state and the is3state flag and rejects
 * an indeterminate state when tristate is off. It then creates the box and wires Checked,
 * Unchecked and Indeterminate to the callback. UpdateWpfElement applies later state and label
 * changes, checking states against the tristate flag stored during setup.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using Ellemex.Chameleon.Engine.InterfaceDef;
using Ellemex.Chameleon.Engine.XmlNodes;


namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal class CheckNode : ActiveNode
    {
        CheckBox self;

        /// <summary>
        /// Copied from is3state during setup and reused by CheckTristateAllowed whenever the state
        /// is updated later.
        /// </summary>
        bool tristate;

        public CheckNode(ElementRegistry registry,
                         AttributeChangeCallback callback)
            : base(registry, callback)
        {
        }

        protected override XmlNodes.GenericNode CreateReader(XmlReader reader)
        {
            return new XmlNodes.CheckNode(reader);
        }

        public override void UpdateWpfElement(string attributeName, string attributeValue)
        {
            if (attributeName == "state")
            {
                bool? state;

                // A null result is the indeterminate state, so success is taken from the return
                // value and not from state.
                if (!XmlCheckState.ToCheckState(attributeValue, out state))
                {
                    throw new ArgumentException("Attribute value `" + attributeValue +
                                                "'is not check state", "attributeValue");
                }

                CheckTristateAllowed(state);
                
                // Setting IsChecked here raises the matching WPF event, so the new state is also
                // sent back through the callback.
                self.IsChecked = state;
            }
            else if (attributeName == "label")
            {
                // Replaces the AccessText built at setup with plain string content.
                self.Content = attributeValue;
            }
            else
            {
                base.UpdateWpfElement(attributeName, attributeValue);
            }
        }

        protected override void SetupWpfElement(NodeAddDelegate add)
        {
            // The adder is called at the end, so a null adder is rejected before anything is
            // built.
            if (null == add)
            {
                throw new TreeException("adder cannot be null for dynamic content");
            }
            
            ElementKey ekey = GetObligatoryKey("check");

            if (null == callback)
            {
                throw new ArgumentException("check `" + ekey +
                                            "' requires a callback to be passed");
            }
            
            bool? state = attributes.GetCheckstateAttribute("state");
            
            // This must be read before CheckTristateAllowed, which consults it.
            tristate = attributes.GetBoolAttribute("is3state");

            CheckTristateAllowed(state);

            // Maps true, false and null to their XML check-state text and reports it under the
            // element's key.
            Action<bool?> stateChanged = b => callback(ekey, "state", XmlCheckState.FromCheckState(b));
            
            self = new CheckBox
            {
                Content = new AccessText { Text = attributes.GetStringAttribute("label") },
                IsChecked = state,
                Margin = new Thickness(0, 5, 0, 5),
                Padding = new Thickness(5, 0, 0, 0),
                IsThreeState = tristate,
            };

            // The handlers are attached after IsChecked was set from the attributes, so the
            // initial state is not reported.
            self.Checked       += (s, e) => stateChanged(true);
            self.Unchecked     += (s, e) => stateChanged(false);
            self.Indeterminate += (s, e) => stateChanged(null);

            add(self, this);
        }

        void CheckTristateAllowed(bool? state)
        {
            // Only a null state with tristate off fails; true and false always pass.
            if (!tristate && !state.HasValue)
            {
                throw new ArgumentException("attribute `state' of check `" +
                                            attributes.GetStringAttribute("key") +
                                            "' cannot be `semichecked', because `is3state' is off");
            }
        }
    }
}
