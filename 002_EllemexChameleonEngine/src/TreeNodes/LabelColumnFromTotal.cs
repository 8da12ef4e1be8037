/*
 * WPF binding converter that divides a double by 2.5, so 300.0 becomes 120.0; any other input
 * yields null, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
	// ReSharper disable once UnusedMember.Global
	internal class LabelColumnFromTotal : IValueConverter
	{
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is double))
				return null;

			return (double) value / 2.5;
		}

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
