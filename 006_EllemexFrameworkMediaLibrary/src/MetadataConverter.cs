/*
 * Supplies three value converters that turn raw metadata values into the types the metadata
 * provider's properties hold. One turns a disc number string into an int, one turns a property key
 * into the matching ItemCreateTimeSource, and one turns a Dimension into a WPF Size.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Framework.Toolkit;

namespace Ellemex.Framework.MediaLibrary
{
    class DiskNumberConverter : IMetadataValueConverter
    {
        public object Convert(object value)
        {
            // Stays 0 when the value is not a string, is empty, or contains no digits.
            int result = 0;
            string diskNumber = value as string;
            if (!String.IsNullOrEmpty(diskNumber))
            {
                // Takes the first run of digits, so "2/3" yields 2 and "Disc 4" yields 4.
                Regex regex = new Regex(@"(\d+)");
                Match match = regex.Match(diskNumber);
                if (match.Success)
                {
                    // A digit run too long for Int32, such as "99999999999", fails here. TryParse
                    // then sets result to 0, and only a warning is logged.
                    if(!Int32.TryParse(match.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
                    {
                        Logger.Warn("Invalid DiscNumber: " + diskNumber);
                    }
                }
            }
            return result;
        }
    }

    class TakenTimeSourceConverter : IMetadataValueConverterWithKey
    {
        public object Convert(object value)
        {
            // With no key, the source cannot be told apart, so this overload always returns None.
            return ItemCreateTimeSource.None;
        }

        public object Convert(object value, IPropertyKey key)
        {
            ItemCreateTimeSource result = ItemCreateTimeSource.None;
            // A null key, or any key other than the three below, leaves None.
            if (key != null)
            {
                switch (key.Key)
                {
                    case PredefinedPropertyKey.DateTimeOriginal:
                        result = ItemCreateTimeSource.ExifDateTimeOriginal;
                        break;

                    case PredefinedPropertyKey.DateTime:
                        result = ItemCreateTimeSource.ExifDateTime;
                        break;

                    case PredefinedPropertyKey.MP4CreationTime:
                        result = ItemCreateTimeSource.MP4CreationTime;
                        break;
                }
            }
            return result;
        }
    }

    class DimensionToSizeConverter : IMetadataValueConverter
    {
        #region IMetadataValueConverter Members

        public object Convert(object value)
        {
            // The cast throws for any value that is not a Dimension, instead of yielding a default
            // size.
            Dimension dimension = (Dimension)value;
            return new Size(dimension.Width, dimension.Height);
        }

        #endregion
    }
}
