/*
 * Turns a button's image attributes into an Image style and pushes it to a StandardButton. An
 * image comes either from a URI, which is used for every state, or from a resource id whose plain,
 * hover and disabled variants must all exist. If neither attribute is given, the button's image is
 * collapsed. The style shows the hover image while the button is under the mouse and the disabled
 * image while the image is disabled.
 */
using System;

namespace Ellemex.Chameleon.Engine.Chrome
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    class StandardButtonImageHelper
    {
        private ImageSource normalSource;
        private ImageSource hoverSource;
        private ImageSource disabledSource;
        private FrameworkElement root;
        private CustomControls.StandardButton parent;
        public StandardButtonImageHelper(XmlNodes.Attributes attributes, FrameworkElement root, CustomControls.StandardButton parent)
        {
            this.root = root;
            this.parent = parent;
            // Giving both attributes is rejected here, while a later UpdateImage call with both
            // only returns false and leaves the current image in place.
            if (!UpdateImage(attributes))
                throw new ArgumentException("you must specify only one of the attributes `image-source', `image-id' for image");
        }
        public bool UpdateImage(XmlNodes.Attributes attributes)
        {
            string source = attributes.GetStringAttribute("image-source");
            string id = attributes.GetStringAttribute("image-id");

            if (source != null && id != null)
                return false;

            if (source != null)
            {
                SetImageSource(source);
            }
            else if (id != null)
            {
                SetImageId(id);
            }
            else
            {
                HideImage();
            }

            return true;
        }
        private void ModifyImageStyle()
        {
            // A new style is built on every call and replaces the previous one, so earlier
            // triggers don't linger.
            Style style = new Style(typeof(Image));
            if (hoverSource != null)
            {
                DataTrigger trigger = new DataTrigger
                {
                    Binding = new Binding("IsMouseOver") {Source = parent, Mode = BindingMode.OneWay},
                    Value = true
                };

                trigger.Setters.Add(new Setter(Image.SourceProperty, hoverSource));
                style.Triggers.Add(trigger);
            }
            if (disabledSource != null)
            {
                // This trigger is added after the hover trigger, so when both apply the disabled
                // image wins, since later WPF triggers take precedence.
                var trigger = new Trigger {Property = UIElement.IsEnabledProperty, Value = false};

                trigger.Setters.Add(new Setter(Image.SourceProperty, disabledSource));
                style.Triggers.Add(trigger);
            }
            // The plain setter is the base value; the triggers above override it only while their
            // conditions hold.
            style.Setters.Add(new Setter(Image.SourceProperty, normalSource));
            parent.setInfoToImage(Visibility.Visible,style);
        }

        public void SetImageSource(string source)
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(source, UriKind.RelativeOrAbsolute);
            image.EndInit();
            // Freezing makes the bitmap read-only, so the one instance can be shared by all three
            // setters.
            image.Freeze();
            normalSource = image;
            hoverSource = image;
            disabledSource = image;
            ModifyImageStyle();
        }
        public void SetImageId(string id)
        {
            // Example: id "save" looks up "save", "save.hover" and "save.disabled" in root's
            // resources, and any missing one throws.
            normalSource = root.TryFindResource(id) as ImageSource;
            hoverSource = root.TryFindResource(id + ".hover") as ImageSource;
            disabledSource = root.TryFindResource(id + ".disabled") as ImageSource;
            if (normalSource == null)
                throw new ArgumentException("image id `" + id + "' is not found");
            if (hoverSource == null)
                throw new ArgumentException("internal error: image id `" + id + "' doesn't have hovered version");
            if (disabledSource == null)
                throw new ArgumentException("internal error: image id `" + id + "' doesn't have disabled version");
            ModifyImageStyle();
        }
        public void HideImage()
        {
            parent.setVisiableToImage(Visibility.Collapsed);
        }

    }
}
