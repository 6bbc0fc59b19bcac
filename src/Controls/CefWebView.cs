/*
 * Declares two bindable properties, Uri with no default and AllowNavigation defaulting to false,
 * stored through GetValue and SetValue so XAML bindings and styles can set them; the view has no
 * drawing or navigation code of its own.
 */
using Xamarin.Forms;

namespace Launcher.Controls
{
    /// <summary>
    /// An embedded browser showing Uri; the desktop platform's renderer draws it.
    /// </summary>
    public class CefWebView : View
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(nameof(Uri), typeof(string), typeof(CefWebView));

        public static readonly BindableProperty AllowNavigationProperty =
            BindableProperty.Create(nameof(AllowNavigation), typeof(bool), typeof(CefWebView), false);

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public bool AllowNavigation
        {
            get => (bool)GetValue(AllowNavigationProperty);
            set => SetValue(AllowNavigationProperty, value);
        }
    }
}
