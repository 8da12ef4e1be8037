/*
 * Builds a 32 by 32 WPF Image from exactly one of two attributes. `image-source' is loaded as a
 * frozen bitmap from a URI. `image-id' is looked up in the root template's resources along with
 * `.hover' and `.disabled' variants. The normal source is displayed; the other two sources are
 * stored, and they are cleared for URI images.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using System.Xml;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	internal class _ImageNode : GenericNode
	{
		public _ImageNode(ElementRegistry registry) : base(registry) { }

		protected override XmlNodes.GenericNode CreateReader(XmlReader reader)
		{
			return new XmlNodes._ImageNode(reader);
		}

		Image image;

		protected override void SetupWpfElement(NodeAddDelegate add)
		{
			var source = attributes.GetStringAttribute("image-source");
			var id = attributes.GetStringAttribute("image-id");
			// Giving neither attribute or both is an error, so exactly one branch below runs.
			if (source == null && id == null)
			{
				throw new ArgumentException("you must specify one of the attributes `image-source' or `image-id' for image");
			}

			if (source != null && id != null)
			{
				throw new ArgumentException("you must specify only one of the attributes `image-source', `image-id' for image");
			}

			image = new Image() { Width = 32, Height = 32, };

			if (source != null)
			{
				SetImageSource(source);
			}
			else if (id != null)
			{
				SetImageId(id);
			}

			image.Source = normalSource;

			add(image, this);
		}

		public void SetImageSource(string source)
		{
			var bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			// RelativeOrAbsolute accepts both relative paths and full URIs.
			bitmapImage.UriSource = new Uri(source, UriKind.RelativeOrAbsolute);
			bitmapImage.EndInit();

			// Freezing makes the bitmap read-only, so WPF can share it across threads.
			bitmapImage.Freeze();
			normalSource = bitmapImage;
			hoverSource = null;
			disabledSource = null;
		}

		public void SetImageId(string id)
		{
			var templ = registry.root.Template;
			// Example: id `close' looks up `close', `close.hover' and `close.disabled'; each must
			// resolve to an ImageSource, or an ArgumentException is thrown.
			normalSource   = templ.TryFindResource(id)            as ImageSource;
			hoverSource    = templ.TryFindResource(id + ".hover") as ImageSource;
			disabledSource = templ.TryFindResource(id + ".disabled") as ImageSource;

			if (normalSource == null)
			{
				throw new ArgumentException("image id `" + id + "' is not found");
			}
			
			if (hoverSource == null)
			{
				throw new ArgumentException("internal error: image id `" + id + "' doesn't have hovered version");
			}

			if (disabledSource == null)
			{
				throw new ArgumentException("internal error: image id `" + id + "' doesn't have disabled version");
			}
		}

		ImageSource normalSource;
		ImageSource hoverSource;
		ImageSource disabledSource;
	}
}
