/*
 * Supplies small reusable WPF pieces: a tool-style window that sizes itself to its content, a text
 * block that trims with an ellipsis and wraps only on request, and the library's English dialog
 * texts as static strings.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ellemex.Framework.UXLibrary.Controls
{
    /// <summary>
    /// A small window for tools beside the main window.
    /// </summary>
    public class ToolWindow : Window
    {
        public ToolWindow()
        {
            // Gives the window a tool-window frame and makes it take the width and height of its
            // content.
            WindowStyle = WindowStyle.ToolWindow;
            SizeToContent = SizeToContent.WidthAndHeight;
        }
    }

    /// <summary>
    /// A text block that ends in an ellipsis where the text does not fit, wrapping only when Wrappable.
    /// </summary>
    public class TruncatingTextBlock : TextBlock
    {
        public TruncatingTextBlock()
        {
            // Trimming needs the text to stay on one line, so wrapping starts off.
            TextTrimming = TextTrimming.CharacterEllipsis;
            TextWrapping = TextWrapping.NoWrap;
        }

        /// <summary>
        /// A plain property, not a dependency property, so it cannot be a binding target; setting
        /// TextWrapping to WrapWithOverflow directly makes this read false.
        /// </summary>
        public bool Wrappable
        {
            get { return TextWrapping == TextWrapping.Wrap; }
            set { TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap; }
        }
    }

    /// <summary>
    /// The library's user interface texts (English).
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Static readonly fields, read at run time rather than compiled into callers as constants
        /// would be.
        /// </summary>
        public static readonly string DiscInfoDialogWindow_DeviceString = "Device:";
        public static readonly string DiscInfoDialogWindow_MmcTextString = "Information about the disc in the device";
        public static readonly string DiscInfoDialogWindow_DiscSpecificationString = "Disc specification";
        public static readonly string DiscInfoDialogWindow_DiscString = "Disc:";
        public static readonly string DiscInfoDialogWindow_DiscEmptyString = "No disc";
        public static readonly string DiscInfoDialogWindow_MediaTypeString = "Media type:";
        public static readonly string DiscInfoDialogWindow_DiscContentString = "Disc content";
        public static readonly string DiscInfoDialogWindow_SessionsString = "Sessions:";
        public static readonly string DiscInfoDialogWindow_TracksString = "Tracks:";
        public static readonly string DiscInfoDialogWindow_UsedSpaceString = "Used space:";
        public static readonly string DiscInfoDialogWindow_FreeSpaceString = "Free space";
        public static readonly string DiscInfoDialogWindow_AvailableSpaceString = "Available space:";
        public static readonly string DiscInfoDialogWindow_DataFilesystemsString = "Data file systems";
        public static readonly string DiscInfoDialogWindow_ISOUnRegString = "ISO 9660:";
        public static readonly string DiscInfoDialogWindow_ISOClosedString = "Closed";
        public static readonly string DiscInfoDialogWindow_UDFUnRegString = "UDF:";
        public static readonly string DiscInfoDialogWindow_UDFOpenString = "Open";
        public static readonly string DiscInfoDialogWindow_BridgedUnRegString = "UDF/ISO bridge:";
        public static readonly string DiscInfoDialogWindow_BridgedOpenString = "Open";
        /// <summary>
        /// The bracketed key fits the [KEY] pattern that NamedFormatHelper fills.
        /// </summary>
        public static readonly string SpaceInMBFormat = "[SIZE_IN_MB] MB";
    }
}
