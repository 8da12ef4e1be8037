/*
 * Maps an icon descriptor string, as IconManager sets it, to a bitmap loaded from a pack URI in a
 * resource assembly; the conversion only works one way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Ellemex.Framework.Burn.UI.Converters
{
    /// <summary>
    /// Turns a node's icon descriptor (IconManager) into its image; no descriptor, no image.
    /// </summary>
    public class DescriptorIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string descriptor = value as string;
            // Anything that is not a string, null included, gives no image, as happens after
            // IconManager clears a node's descriptor.
            if (descriptor == null)
                return null;
            return new BitmapImage(new Uri(@"pack://application:,,,/Elterix.Burn.UI;Component/LayoutInfoIcons/" + descriptor + ".png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
