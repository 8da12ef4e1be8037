/*
 * Root node for the license dialog. It passes the registry, template and callbacks to
 * WindowRootNode, turns on CloseOnEsc, and supplies the XML licensedialog reader.
 */
using XmlReaderSansNamespace = System.Xml.XmlReader;
using XmlNode = Ellemex.Chameleon.Engine.XmlNodes.GenericNode;
using DialogKey = Ellemex.Chameleon.Engine.InterfaceDef.DialogKey;
using GlobalCallback = Ellemex.Chameleon.Engine.InterfaceDef.GlobalCallback;
using LicenseDialogTemplate = Ellemex.Chameleon.Engine.Templates.LicenseDialogTemplate;
using XmlLicensedialogNode = Ellemex.Chameleon.Engine.XmlNodes.LicensedialogNode;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	// ReSharper disable once UnusedMember.Global
	internal class LicensedialogNode : WindowRootNode
	{
        public LicensedialogNode(ElementRegistry registry, LicenseDialogTemplate template, DialogCallbacks callbacks) : base(registry, template, callbacks)
		{
			// Set after the base constructor has run, so it is in place before Init parses the
			// tree.
			CloseOnEsc = true;
		}

        protected override XmlNode CreateReader(XmlReaderSansNamespace reader)
        {
            // GenericNode.Init calls this; the attributes this reader parses become this node's
            // attributes.
            return new XmlLicensedialogNode(reader);
        }
    }
}
