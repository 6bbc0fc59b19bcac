/*
 * Lets XAML name an image resource embedded in the launcher's assembly and get back an ImageSource
 * loading it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Launcher.Helpers
{
    /// <summary>
    /// An ImageSource from a resource embedded in this assembly.
    /// </summary>
    [ContentProperty(nameof(ResourceId))]
    public class EmbeddedImage : IMarkupExtension<ImageSource>
    {
        /// <summary>
        /// The marked content property, so XAML can set it without naming it.
        /// </summary>
        public string ResourceId { get; set; }

        /// <summary>
        /// Always searches this class's assembly, whichever assembly the XAML comes from.
        /// </summary>
        public ImageSource ProvideValue(IServiceProvider serviceProvider) => ImageSource.FromResource(ResourceId, typeof(EmbeddedImage).Assembly);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
