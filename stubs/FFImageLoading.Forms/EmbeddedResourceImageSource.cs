// Stands in for FFImageLoading.Forms' "resource://" image sources: an image embedded in one of the loaded assemblies.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class EmbeddedResourceImageSource : StreamImageSource
    {
        public EmbeddedResourceImageSource(Uri uri)
        {
            Uri = uri ?? throw new ArgumentNullException(nameof(uri));
            Stream = token => Task.FromResult(OpenResource());
        }

        /// <summary>resource://{manifest resource name}</summary>
        public Uri Uri { get; }

        public string ResourceName => Uri.OriginalString.Substring("resource://".Length);

        // The first loaded assembly that embeds the resource; null when none does.
        Stream OpenResource()
        {
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic)
                .FirstOrDefault(a => a.GetManifestResourceNames().Contains(ResourceName));
            return assembly?.GetManifestResourceStream(ResourceName);
        }

        public override string ToString() => Uri.OriginalString;
    }

    /// <summary>
    /// Reads CachedImage.Source from XAML text: "resource://…" is an embedded image, anything else
    /// is read as Xamarin.Forms reads an Image's source.
    /// </summary>
    public class CachedImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value != null && value.StartsWith("resource://", StringComparison.OrdinalIgnoreCase))
                return new EmbeddedResourceImageSource(new Uri(value));
            return new ImageSourceConverter().ConvertFromInvariantString(value);
        }
    }
}
