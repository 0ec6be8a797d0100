using System.Globalization;
using System.Resources;

namespace BralaVik.Resources
{
    /// <summary>
    /// Typed access to the strings in AppResources.resx.
    /// </summary>
    public class AppResources
    {
        static ResourceManager resourceManager;

        public static ResourceManager ResourceManager =>
            resourceManager ?? (resourceManager = new ResourceManager("BralaVik.Resources.AppResources", typeof(AppResources).Assembly));

        public static CultureInfo Culture { get; set; }

        public static string LostInternetMessage => ResourceManager.GetString(nameof(LostInternetMessage), Culture);
    }
}
