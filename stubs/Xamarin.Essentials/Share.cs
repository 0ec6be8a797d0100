// Stands in for Xamarin.Essentials.Share: prints the file the phone's share sheet would offer.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareFile
    {
        public ShareFile(string fullPath)
        {
            FullPath = fullPath ?? throw new ArgumentNullException(nameof(fullPath));
        }

        public string FullPath { get; }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }

        /// <summary>Where the share popover is anchored (tablets).</summary>
        public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            if (request?.File == null)
                throw new ArgumentException("A file to share is required.", nameof(request));
            var size = System.IO.File.Exists(request.File.FullPath)
                ? $"{new FileInfo(request.File.FullPath).Length} bytes"
                : "missing";
            DeviceStandIn.Print($"[share] {request.Title}: {request.File.FullPath} ({size})");
            return Task.CompletedTask;
        }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>Thrown where the device lacks a feature; the phone stand-in has them all, so nothing throws it.</summary>
    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message = null) : base(message) { }
    }
}
