/*
 * Converts a bound value to its text in invariant upper case; use it only for one-way bindings,
 * since ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Ixtelin.Daltevia.Settings
{
    class ToUpperStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,CultureInfo culture)
        {
            return (value.ToString().ToUpperInvariant());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
