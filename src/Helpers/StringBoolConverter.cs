/*
 * Maps a binding value to whether it is a non-empty string; null and non-string values give false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Launcher.Helpers
{
    /// <summary>
    /// True for a string that is not empty.
    /// </summary>
    public class StringBoolConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);

        /// <summary>
        /// Only one-way bindings work, because any write back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        public object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
