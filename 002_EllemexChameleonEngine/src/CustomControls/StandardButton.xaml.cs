/*
 * Wraps an inner Button from its XAML, forwarding IsDefault through a binding and Click through
 * the event accessors. Text, image visibility, style and grid column can be set before the control
 * loads: each setter caches its value and applies it only to the current label or image. Until
 * Loaded runs, those fields hold placeholder elements that are not in the visual tree. Loaded
 * swaps in the template's parts named "label" and "image" and applies the cached values.
 */
namespace Ellemex.Chameleon.Engine.CustomControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for StandardButton.xaml
    /// </summary>
    public partial class StandardButton : UserControl
    {
        public static readonly DependencyProperty IsDefaultProperty
            = DependencyProperty.Register("IsDefault", typeof(bool), typeof(StandardButton), new UIPropertyMetadata(false));

        public bool IsDefault
        {
            get { return (bool) GetValue(IsDefaultProperty); }
            set { SetValue(IsDefaultProperty, value); }
        }

        private string _content;
        private Visibility _visibility;
        private Style _style;
        private int _columnForImage;
        public event RoutedEventHandler Click
        {
            add { innerButton.Click += value; }
            remove { innerButton.Click -= value; }
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its own subtree, and a whole
        /// subtree is searched before the next sibling, so the first match in tree order is
        /// returned, or null.
        /// </summary>
        public T FindFirstVisualChild<T>(DependencyObject obj, string childName) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                // 对子元素进行判断
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null)
                {
                    if (child is T && child.GetValue(NameProperty).ToString() == childName)
                    {
                        return (T)child;
                    }
                    else
                    {
                        var childOfChild = FindFirstVisualChild<T>(child, childName);
                        if (childOfChild != null)
                            return childOfChild;
                    }
                }
            }

            return null;
        }

        public Image image = new Image();
        public Label label = new Label();

        public StandardButton()
        {
            InitializeComponent();

            // Binding the inner button's IsDefault to this control lets callers set it on the
            // wrapper and still get the Enter-key default behaviour.
            innerButton.SetBinding(Button.IsDefaultProperty, new Binding("IsDefault") { Source = this });
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            image = FindFirstVisualChild<Image>(innerButton, "image");
            label = FindFirstVisualChild<Label>(innerButton, "label");
            // Text cached by setText before loading is applied here.
            label.Content = _content;

            if (image != null)
            {
                image.Visibility = _visibility;
                if (_style != null)
                    image.Style = _style;
                // _columnForImage stays 0 when setColumnToGrid was never called.
                Grid.SetColumn(image,_columnForImage);
            }
        }
        public void setText(string content)
        {
            _content = content;
            if (label != null)
            {
                label.Content = _content;
            }
        }

        /// <summary>
        /// Called by the image helper; a style passed here replaces the image's style as soon as
        /// the image is present.
        /// </summary>
        public void setInfoToImage(Visibility visibility,Style style)
        {
            _visibility = visibility;
            _style = style;
            
            if (image != null)
            {
                image.Visibility = _visibility;
                // As in Loaded, a null style keeps the template's own image style.
                if (_style != null)
                    image.Style = _style;
            }
        }

        public void setVisiableToImage(Visibility visibility)
        {
            _visibility = visibility;
            if (image != null)
            {
                image.Visibility = _visibility;
            }
        }

        public void setColumnToGrid(int columnForImage)
        {
            _columnForImage = columnForImage;
            if (image != null)
            {
                Grid.SetColumn(image, _columnForImage);
            }
        }

        
    }
}
