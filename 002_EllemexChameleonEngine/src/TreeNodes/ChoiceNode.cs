/*
 * Builds a single-selection control from item children collected beforehand: a group of radio
 * buttons or one combo box, depending on the style attribute. AddChild is the adder the children
 * use. It records each item's key in order with its element, and it keeps a paragraph element,
 * without adding anything to the visual tree. SetupWpfElement checks selected-key against those
 * records, places the paragraph and then builds the radio or combo items, storing for each key an
 * action that selects it. UpdateWpfElement runs that action, and the control's selection events
 * report the new key back through the callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

using Ellemex.Chameleon.Engine.InterfaceDef;
using Ellemex.Chameleon.Engine.XmlNodes;


namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal class ChoiceNode : ActiveNode
    {
        /// <summary>
        /// Holds the last paragraph child seen by AddChild; a later paragraph replaces an earlier
        /// one.
        /// </summary>
        UIElement paragraph = null;

        // we have to remember children order for combo
        List<ElementKey> childOrder = new List<ElementKey>();

        // we have to remember children themselves for radios
        Dictionary<ElementKey, UIElement> children = new Dictionary<ElementKey, UIElement>();

        // we have to remember select functions for every child
        Dictionary<ElementKey, Action> select = new Dictionary<ElementKey, Action>();

        /// <summary>
        /// Reset at each setup so that only the first element laid out gets top spacing.
        /// </summary>
        bool firstMargin;

        /// <summary>
        /// Stays null until selected-key is given or an item is picked, and is compared with each
        /// child key to set the initial selection.
        /// </summary>
        ElementKey selectedKey = null;

        public ChoiceNode(ElementRegistry registry,
                          AttributeChangeCallback callback)
            : base(registry, callback)
        {
        }

        protected override NodeAddDelegate Adder { get { return AddChild; } }

        protected override XmlNodes.GenericNode CreateReader(XmlReader reader)
        {
            return new XmlNodes.ChoiceNode(reader);
        }

        bool IsRadio()
        {
            // Any style other than combo or radio, including a missing one, throws.
            switch (attributes.GetStringAttribute("style"))
            {
                case "combo":
                    return false;

                case "radio":
                    return true;

                default:
                    throw new ArgumentException("choice style must be `combo' or `radio'");
            }
        }

        public override void UpdateWpfElement(string attributeName, string attributeValue)
        {
            if (attributeName == "selected-key")
            {
                ElementKey key = new ElementKey(attributeValue);

                // Unknown keys throw instead of being ignored, and select is only filled once
                // SetupWpfElement has built the items.
                if (!select.ContainsKey(key))
                {
                    ElementKey ekey = GetObligatoryKey("choice");
                    throw new ArgumentException("Choice `" + ekey +
                                                "' doesn't have an item with key `" +
                                                attributeValue + "'");
                }

                select[key]();
            }
            else
            {
                base.UpdateWpfElement(attributeName, attributeValue);
            }
        }

        protected override void SetupWpfElement(NodeAddDelegate add)
        {
            ElementKey ekey = GetObligatoryKey("choice");
            
            string selkeyName = attributes.GetStringAttribute("selected-key");

            if (null != selkeyName)
            {
                selectedKey = new ElementKey(selkeyName);

                // Relies on the children already being recorded through AddChild, so the key must
                // name an item child of this choice.
                if (!children.ContainsKey(selectedKey))
                {
                    throw new ArgumentException("attribute `selected-key' at choice `" +
                                                ekey + "' points at nonexisting child item");
                }
            }

            firstMargin = true;

            // The paragraph goes first, so it takes the first margin.
            if (null != paragraph)
            {
                ((FrameworkElement)paragraph).Margin = NextMargin();
                add(paragraph, this);
            }

            if (IsRadio())
            {
                AddRadioItems(add, ekey);
            }
            else
            {
                AddComboItems(add, ekey);
            }
        }

        /// <summary>
        /// Example: a paragraph followed by two radios gets (0,8,0,8), (0,0,0,8) and (0,0,0,8);
        /// without a paragraph, the first radio gets the top spacing instead.
        /// </summary>
        Thickness NextMargin()
        {
            if (firstMargin)
            {
                firstMargin = false;
                return new Thickness(0, 8, 0, 8);
            }
            else
            {
                return new Thickness(0, 0, 0, 8);
            }
        }

        void AddRadioItems(NodeAddDelegate add, ElementKey ekey)
        {
            foreach (ElementKey childKey in childOrder)
            {
                UIElement iconTag = children[childKey];
                ElementKey childKeyClone = childKey.Clone();

                // GroupName is the choice's key, so the buttons of this choice exclude each other
                // but not those of other choices. IsChecked is set before Checked is wired, so the
                // initial selection is not reported.
                RadioButton button = new RadioButton
                {
                    Content = iconTag,
                    IsChecked = childKey.Equals(selectedKey),
                    GroupName = ekey.ToString(),
                    Margin = NextMargin(),
                    Padding = new Thickness(5, 0, 0, 0)
                };

                // Fires on clicks and on the select action below, so both paths update selectedKey
                // and report the key.
                button.Checked += (s, e) =>
                {
                    selectedKey = childKeyClone;
                    callback(ekey, "selected-key", childKeyClone.ToString());
                };
                
                add(button, this);

                // Setting IsChecked to true lets WPF uncheck the other buttons of the group.
                select[childKey] = () =>
                {
                    button.IsChecked = true;
                };
            }
        }

        void AddComboItems(NodeAddDelegate add, ElementKey ekey)
        {
            ComboBox combobox = new ComboBox
            {
                Margin = NextMargin(),
                IsEditable = false,
            };
            
            foreach (ElementKey childKey in childOrder)
            {
                UIElement iconTag = children[childKey];

                // object.Equals lets a null selectedKey match no item, leaving nothing selected.
                ComboBoxItem boxitem = new ComboBoxItem
                {
                    Content = iconTag,
                    IsSelected = object.Equals(childKey, selectedKey),
                };
                
                combobox.Items.Add(boxitem);
                select[childKey] = () => boxitem.IsSelected = true;
            }

            // Wired after the items are filled, so the initial selection is not reported.
            // SelectedIndex is looked up in childOrder, which holds because the items were added
            // in that same order.
            combobox.SelectionChanged += (s, e) =>
            {
                selectedKey = childOrder[combobox.SelectedIndex];
                callback(ekey, "selected-key", selectedKey.ToString());
            };
            
            add(combobox, this);
        }

        /// <summary>
        /// Returns 0 for every child because nothing is placed yet, and nodes that are neither
        /// items nor paragraphs are dropped.
        /// </summary>
        int AddChild(UIElement element, GenericNode node)
        {
            if (node is ItemNode)
            {
                ItemNode itemNode = node as ItemNode;

                // A duplicate item key is appended to childOrder again, while children keeps only
                // the last element for it.
                childOrder.Add(itemNode.key);
                children[itemNode.key] = element;
            }
            else if (node is ParaNode)
            {
                paragraph = element;
            }
            
            return 0;
        }
    }
}
