/*
 * Keeps a WPF Image showing the right picture for its parent in normal, hovered and disabled
 * states. The attributes choose one of three cases: one bitmap loaded from image-source, three
 * resources found under image-id, or a hidden image. Either picture case stores three sources and
 * then rebuilds the Image's style, so WPF triggers choose among them. The constructor applies the
 * attributes once, and UpdateImage can be called again later.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ellemex.Chameleon.Engine.XmlNodes;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	internal class ButtonImageHelper
	{
		public Image Image { get; protected set; }
		private ImageSource normalSource;
		private ImageSource hoverSource;
		private ImageSource disabledSource;

		private FrameworkElement root;
		private FrameworkElement parent;
		
		public ButtonImageHelper(Attributes attributes, FrameworkElement root, FrameworkElement parent, Image image)
		{
			this.root = root;
			this.parent = parent;
			this.Image = image;
			// UpdateImage returns false only when both attributes are present. When neither is
			// present it hides the image and still succeeds.
			if (!UpdateImage(attributes))
				throw new ArgumentException("you must specify only one of the attributes `image-source', `image-id' for image");
		}

		public bool UpdateImage(Attributes attributes)
		{
			string id, source;			
			source = attributes.GetStringAttribute("image-source");
			id = attributes.GetStringAttribute("image-id");
			if (source != null && id != null)
				return false;
			if (source != null)
				SetImageSource(source);
			else if (id != null)
				SetImageId(id);
			else
				HideImage();
			return true;
		}

		/// <summary>
		/// Builds a new style on each call. The hover trigger binds to the parent's IsMouseOver, so
		/// hovering anywhere on the parent swaps the picture. The disabled trigger tests the
		/// Image's own IsEnabled, which WPF inherits from disabled ancestors.
		/// </summary>
		private void ModifyImageStyle()
		{
			Style style = new Style(typeof(Image));
			if (hoverSource != null)
			{
				DataTrigger hoverTrigger = new DataTrigger()
				{
					Binding = new Binding("IsMouseOver") { Source = parent, Mode = BindingMode.OneWay },
					Value = true
				};
				hoverTrigger.Setters.Add(new Setter(Image.SourceProperty, hoverSource));
				style.Triggers.Add(hoverTrigger);
			}
			
			if (disabledSource != null)
			{
				Trigger disabledTrigger = new Trigger();
				disabledTrigger.Property = UIElement.IsEnabledProperty;
				disabledTrigger.Value = false;
				disabledTrigger.Setters.Add(new Setter(Image.SourceProperty, disabledSource));
				style.Triggers.Add(disabledTrigger);
			}
			style.Setters.Add(new Setter(Image.SourceProperty, normalSource));
			// Shows the image again after an earlier HideImage.
			Image.Visibility = Visibility.Visible;
			Image.Style = style;
		}

		public void SetImageSource(string source)
		{
			BitmapImage image = new BitmapImage();
			image.BeginInit();
			image.UriSource = new Uri(source, UriKind.RelativeOrAbsolute);
			image.EndInit();
			// All three states get this same bitmap, so an image-source picture looks the same
			// when hovered or disabled.
			image.Freeze();
			normalSource = image;
			hoverSource = image;
			disabledSource = image;
			ModifyImageStyle();
		}
		public void SetImageId(string id)
		{			
			// For id "ok", the resources "ok", "ok.hover" and "ok.disabled" are looked up from
			// root. Each must resolve to an ImageSource, or an exception is thrown.
			normalSource = root.TryFindResource(id) as ImageSource;
			hoverSource = root.TryFindResource(id + ".hover") as ImageSource;
			disabledSource = root.TryFindResource(id + ".disabled") as ImageSource;
			if (normalSource == null)
				throw new ArgumentException("image id `" + id +"' is not found");
			if (hoverSource == null)
				throw new ArgumentException("internal error: image id `" + id + "' doesn't have hovered version");
			if (disabledSource == null)
				throw new ArgumentException("internal error: image id `" + id + "' doesn't have disabled version");
			ModifyImageStyle();
		}
		public void HideImage()
		{			
			Image.Visibility = Visibility.Hidden;
		}
	}
}
