using System;
using System.Globalization;
using System.Windows.Data;

namespace Ellemex.Framework.Burn.ViewModel
{
    public static class FormatHelper
    {
        /// <summary>
        /// The first part of the disc icon's file name: AudioCD, or the medium's family CD, DVD or BD,
        /// else Unknown.
        /// </summary>
        public static string DiscTypeToIconNameBase(LogicalFormatType format, MediaType media)
        {
            return format == LogicalFormatType.AUDIO ? "AudioCD" : MediaTypeToUnlocalizedString(media);
        }

        public static string MediaTypeToUnlocalizedString(MediaType media)
        {
            switch ((int)media / 100)
            {
                case 1: return "CD";
                case 2: return "DVD";
                case 3: return "BD";
                default: return "Unknown";
            }
        }
    }

    /// <summary>
    /// Turns a device into the text a device list shows.
    /// </summary>
    public class OpticalDevicesViewLocator : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            OpticalDevice device = value as OpticalDevice;
            return device == null ? null : device.Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
