/*
 * Turns a dialog's XML source into a node tree, registers it, and gives access by key for showing,
 * replacing, closing and reading or updating element attributes. ParseDialogSource creates a
 * Factory and ElementRegistry for each dialog and parses the header. It then picks the root node
 * type from the root element's name, builds the tree, and lets the shared DialogRegistry assign
 * the key. Other methods look up the root or an element by key; an unknown dialog or element key
 * throws ArgumentException.
 */
using System;
using Ellemex.Chameleon.Engine.InterfaceDef;
using System.Xml;
using Ellemex.Chameleon.Engine.XmlNodes;
using Ellemex.Chameleon.Engine.TreeNodes;
using Ellemex.Chameleon.Engine.Chrome;
using System.IO;

namespace Ellemex.Chameleon.Engine
{
    public class ParserException : Exception
    {
        public ParserException(string s)
            : base(s)
        {
        }
    }

    class Parser : DialogInterface
    {
        private DialogRegistry registry = new DialogRegistry();

        private DialogKey ParseDialogSource(DialogSource dialogSource, GlobalCallback callback)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // Fragment conformance relaxes document-level checks. Skipping comments, processing
            // instructions and whitespace means node classes that test reader.Name see only
            // elements and text.
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreWhitespace = true;

            ElementRegistry elementRegistry = new ElementRegistry();
            Factory factory = new Factory(registry, elementRegistry, callback);
            RootNode root;
            using (StringReader stringReader = new StringReader(dialogSource.Xml))
            using (XmlReader xmlReader = XmlReader.Create(stringReader, settings))
            {
                xmlReader.Read();
                // The switch below reads the reader's current name, so header parsing must leave
                // the reader on the root element.
                new HeaderNode(xmlReader).Parse();
                
                switch (xmlReader.Name)
                {
                    case "licensedialog":
                        root = factory.CreateLicensedialogNode();
                        break;

                    case "progressdialog":
                        root = factory.CreateProgressdialogNode();
                        break;

                    // Unrecognized root names still get a root node here instead of failing.
                    default:
                        root = factory.CreateUnknownRootNode();
                        break;
                }

                // The root has no parent, so it gets no adder.
                root.Init(xmlReader, null, factory);
            }
            // Registration happens only after parsing succeeds and the reader is closed, so a
            // parse error registers nothing.
            registry.RegisterDialog(root.NameHint, elementRegistry, factory);
            return factory.Key;
        }

        public DialogKey CreateAndShowDialog(DialogSource dialogSource, GlobalCallback callback, DialogFrame frame)
        {
            DialogKey key = ParseDialogSource(dialogSource, callback);
            // The dialog is already registered under its key when Open runs.
            GetDialog(key).Open(frame);
            return key;
        }

        public DialogKey ReplaceDialog(DialogKey oldkey, DialogSource dialogSource, GlobalCallback callback)
        {
            DialogKey key = ParseDialogSource(dialogSource, callback);
            // The old dialog stays registered; removing it takes a separate CloseDialog call.
            ReplaceDialog(oldkey, key);
            return key;
        }

        public void ReplaceDialog(DialogKey oldkey, DialogKey key)
        {
            // The new key is looked up first, so an unknown new key throws before the old dialog
            // yields. An unknown old key throws before Acquire is called.
            GetDialog(key).Acquire(GetDialog(oldkey).Yield());
        }

        internal RootNode GetDialog(DialogKey key)
        {
            return registry.GetElementRegistry(key).root;
        }

        public void CloseDialog(DialogKey key)
        {
            // An unknown key throws at GetDialog, before anything is closed or removed.
            GetDialog(key).Close();
            registry.UnregisterDialog(key);
        }

        public string ReadElementAttribute(DialogKey key, ElementKey ekey, string attributeName)
        {
            // Two lookups: the dialog's registry, then the element within it. Each throws
            // ArgumentException if its key is not registered.
            return registry.GetElementRegistry(key).FindElement(ekey).ReadAttribute(attributeName);
        }

        public void UpdateElementAttribute(DialogKey key, ElementKey ekey, string attributeName, string attributeValue)
        {
            registry.GetElementRegistry(key).FindElement(ekey).UpdateAttribute(attributeName, attributeValue);
        }
    }
}
