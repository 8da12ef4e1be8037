/*
 * Loads an RTF file named by the 'source' attribute into a read-only RichTextBox and passes it to
 * the parent adder. The file is opened read-only with shared reading, and TextRange.Load fills the
 * empty FlowDocument. Each path, access or format failure is reported as a wrong 'source' value,
 * while an out-of-range FileStream argument is reported as internal.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	// ReSharper disable once UnusedMember.Global
	internal class RtfNode : GenericNode
	{
        public RtfNode(ElementRegistry registry) : base(registry) { }

        protected override XmlNodes.GenericNode CreateReader(System.Xml.XmlReader reader)
        {
            return new XmlNodes.RtfNode(reader);
        }

        protected override void SetupWpfElement(NodeAddDelegate add)
		{
			var document = new FlowDocument();
			// The range spans the whole empty document, so loading fills it with the file's
			// content.
			var range = new TextRange(document.ContentStart, document.ContentEnd);
			string path = attributes.GetStringAttribute("source");
			if (string.IsNullOrEmpty(path))
                ThrowAttributeValueWrong("Rtf control requires a non-empty `source'", "source", path);

			// Catch order matters: ArgumentOutOfRangeException must precede ArgumentException, and
			// the file, directory and path-length exceptions must precede IOException, because
			// each derives from the later one.
			try {
				using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
					try {
						range.Load(stream, DataFormats.Rtf);
				    } catch (ArgumentException exc) {
				        ThrowAttributeValueWrong("file format is not RTF", "source", path, exc);
				    }
				}
			} catch (ArgumentOutOfRangeException exc) {
                ThrowInternalException("wrong mode for FileStream constructor", exc);
			} catch (ArgumentException exc) {
                ThrowAttributeValueWrong("invalid RTF file path", "source", path, exc);
			} catch (NotSupportedException exc) {
                ThrowAttributeValueWrong("invalid RTF file path", "source", path, exc);
			} catch (System.Security.SecurityException exc) {
                ThrowAttributeValueWrong("no permission to access RTF file", "source", path, exc);
			} catch (FileNotFoundException exc) {
                // Reports the tried path and the current directory, since a relative source is
                // resolved against the current directory.
                ThrowAttributeValueWrong("RTF file not found, tried path `" + exc.FileName + "', current directory is `" + Environment.CurrentDirectory + "'", "source", path, exc);
			} catch (DirectoryNotFoundException exc) {
                ThrowAttributeValueWrong("directory not found", "source", path, exc);
			} catch (PathTooLongException exc) {
                ThrowAttributeValueWrong("path too long for", "source", path, exc);
			} catch (IOException exc) {
                ThrowAttributeValueWrong("I/O exception while accessing RTF file", "source", path, exc);
			} catch (UnauthorizedAccessException exc) {
                ThrowAttributeValueWrong("Not authorized to access RTF file", "source", path, exc);
			}

		    // Scrolls vertically once content exceeds the box, which is at least 75 units tall.
		    var textBox = new RichTextBox(document)
		    {
		        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
		        MinHeight = 75.0,
		        IsReadOnly = true,
		        Margin = new Thickness(0.0, 6.0, 0.0, 6.0),
		        Padding = new Thickness(4.0)
		    };

			add(textBox, this);
		}
	}
}
