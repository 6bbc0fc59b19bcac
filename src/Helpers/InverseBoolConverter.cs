/*
 * Negates a bool in both binding directions; any value that is not a bool, null included, counts
 * as false and so becomes true.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Launcher.Helpers
{
    public class InverseBoolConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
