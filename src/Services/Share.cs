/*
 * Shares files through the platform share sheet. ShareScreen writes a screenshot to the cache
 * directory, and ShareAttachment copies an existing file there under a display name. Both pass the
 * cached path to ShareContent and report success as a bool, returning false when an exception is
 * caught.
 */
using System;
using System.IO;
using BralaVik.Extensions;
using BralaVik.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BralaVik.Services
{
    public class Share
    {
        /// <summary>
        /// Share Screen Content
        /// </summary>
        /// <param name="attachmentFileName">Optional Screenshot Attachment File</param>
        /// <param name="title">Optional title in message</param>
        /// <returns></returns>
        public static async System.Threading.Tasks.Task<bool> ShareScreen(
            string attachmentFileName = null, string title = null)
        {
            try
            {
                // Without a file name the screenshot is cached as ScreenShare.png, so each such
                // share replaces the previous file.
                var shareName = string.IsNullOrEmpty(attachmentFileName) ? "ScreenShare.png" : attachmentFileName;
                var titleName = string.IsNullOrEmpty(title) ? "Share screen" : title;
                var bytes = await SessionInfo.ScreenshotManager.CaptureAsync();
                var storeFile = Path.Combine(FileSystem.CacheDirectory, shareName);
                var stream = File.Create(storeFile);
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();
                await ShareContent(storeFile, titleName);

                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }




        public static async System.Threading.Tasks.Task<bool> ShareAttachment(string subject, string attachmentFilePath,
            string displayFileName)
        {
            bool successful = false;

            try
            {
                // The display name becomes the cached copy's file name, so the shared file carries
                // that name, and any cached file with the same name is replaced.
                var publicAttachmentFilePath = Path.Combine(FileSystem.CacheDirectory, displayFileName);
                await CopyFileAsync(attachmentFilePath, publicAttachmentFilePath);
                await ShareContent(publicAttachmentFilePath, subject);
                successful = true;
            }
            catch (FeatureNotSupportedException fnsEx)
            {
                // Feature not supported on device
            }
            catch (Exception ex)
            {
                // Other error
            }

            return successful;
        }




        private static async System.Threading.Tasks.Task ShareContent(string attachmentPath, string subject)
        {
            // Anchor for the share sheet: the bounds of the current page when the main page is a
            // NavigationPage showing a ContentPage, otherwise a fixed 320 by 50 rectangle at (0,
            // 5).
            var bounds = ((Application.Current.MainPage as NavigationPage)?.CurrentPage as ContentPage)?.Bounds ??
                         new Xamarin.Forms.Rectangle(0, 5, 320, 50);

            await Xamarin.Essentials.Share.RequestAsync(new ShareFileRequest
            {
                Title = subject,
                File = new ShareFile(attachmentPath),
                PresentationSourceBounds = bounds.ToSystemRectangle()
            });
        }

        /// <summary>
        /// Opens the source with FileShare.ReadWrite, so a file that another stream still holds
        /// open for writing can be read. Errors are logged and not rethrown.
        /// </summary>
        public static async System.Threading.Tasks.Task CopyFileAsync(string sourceFilePath, string destinationFilePath)
        {
            try
            {
                using (var sourceStream = File.Open(sourceFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var destinationStream = File.Create(destinationFilePath))
                    {
                        await sourceStream.CopyToAsync(destinationStream);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.GetInstance().Log(Logging.Level.Error, e.Message, e.StackTrace);
            }
        }

        private static System.Drawing.Rectangle ToSystemRectangle(Rectangle rect)
        {
            return new System.Drawing.Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }
    }
}
