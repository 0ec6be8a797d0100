// Stands in for the FFImageLoading core assembly: the namespaces FFImageLoading, FFImageLoading.Cache and FFImageLoading.Work.
namespace FFImageLoading
{
    /// <summary>
    /// The image service of the library. The app only imports this namespace; images are not
    /// downloaded or decoded here.
    /// </summary>
    public static class ImageService
    {
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All,
        None,
    }
}

namespace FFImageLoading.Work
{
    /// <summary>A change applied to an image after it is loaded.</summary>
    public interface ITransformation
    {
        /// <summary>Tells this transformation and its settings apart (part of the cache key).</summary>
        string Key { get; }
    }
}
