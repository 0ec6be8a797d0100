/*
 * Caches PDF files in a "pdf" folder under the app data directory and shows them in
 * PdfSfViewerPage. OpenPdf blocks overlapping requests with a static flag and checks connectivity,
 * then calls GetAndSavePdf. That method reuses a cached file, or fills the cache by HTTP download,
 * or, when the URL has no "http", through DataSyncService by statement ID. The cache name is
 * "{statementId}.pdf" for a nonzero ID and flatten(url) otherwise, and CheckIfPdfExistsLocally
 * builds the same names. CleanUpLocalPdfs removes cached files whose paths mention none of the
 * given statement IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using BralaVik.Services;
using BralaVik.Services.Interfaces;
using FFImageLoading;
using BralaVik.Pages;

namespace BralaVik.Helpers
{
    public class PdfHelper
    {
        private readonly string PdfDirectory;
        private readonly IPopUpService _popUpService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Static, so every PdfHelper instance shares it; while it is true, further OpenPdf calls
        /// are skipped rather than queued.
        /// </summary>
        private static bool pdfInProgress;

        /// <summary>
        /// Turns a URL into a file name: each "/" becomes "__", ".." is removed, and each character
        /// outside letters, digits and a few punctuation marks becomes "_". ".pdf" is appended
        /// unless the extension is already .pdf in any case. Example: "docs/terms v2" becomes
        /// "docs__terms v2", then "docs__terms_v2", then "docs__terms_v2.pdf".
        /// </summary>
        public static string flatten(string pdfUrl)
        {
            UriBuilder uri1 = new UriBuilder(pdfUrl);
            string result = pdfUrl;
            result = result.Replace("/", "__");
            result = result.Replace("..", "");
            System.Text.RegularExpressions.Regex fileNameRegex = new System.Text.RegularExpressions.Regex("[^0-9a-zA-Z-.,_]");
            result = fileNameRegex.Replace(result, "_");
            if (Path.GetExtension(result)?.ToLower() != ".pdf")
            {
                result += ".pdf";
            }
            return result;
        }

        public PdfHelper(INavigationService navigationService, IPopUpService popUpService)
        {
            _popUpService = popUpService;
            _navigationService = navigationService;

            // Every cached path is combined with this folder, so it must exist before
            // GetAndSavePdf writes; CreateDirectory leaves an existing folder as it is.
            PdfDirectory = Path.Combine(FileSystem.AppDataDirectory, "pdf");
            // Create PDF catche directory if it does not exists
            Directory.CreateDirectory(PdfDirectory);
        }
        /// <summary>
        /// Shows the PDF at url, passing the local file path to the viewer page as options["Url"];
        /// a nonzero statementId names the cache file and enables the statement download path. The
        /// outer finally turns the busy indicator off on every path, including the early return and
        /// the skipped case.
        /// </summary>
        public async Task OpenPdf(string url, Dictionary<string, object>? options = null, long statementId = 0)
        {
            await _navigationService.IsBusy(true);
            Logging.GetInstance().Log(Logging.Level.Info, $"try to open pdf with url={url ?? "null url"}");
            try
            {
                if (pdfInProgress == false)
                {
                    pdfInProgress = true;
                    try
                    {
                        // This is checked before the cache is looked at, so even an already cached
                        // PDF needs internet access to open.
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            string? pdfLocalPath = await GetAndSavePdf(url, statementId);
                            // Null means the statement download failed and has already shown its
                            // own alert, so nothing more is shown here.
                            if (pdfLocalPath == null)
                            {
                                return;
                            }
                            // When the caller passes a dictionary, it is changed in place.
                            options ??= new Dictionary<string, object>();
                            options["Url"] = pdfLocalPath;
                            try
                            {
                                await _navigationService.PushAsync<PdfSfViewerPage>(options);
                            }
                            catch (Exception ex)
                            {
                                // Navigation failures are only logged, so the user sees no alert
                                // for them.
                                Logging.GetInstance().Log(Logging.Level.Fatal, ex.Message, ex.StackTrace);
                            }
                        }
                        else
                        {
                            await _popUpService.Alert("No internet connectivity,\n\nPlease try again", "Ok");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached by download errors rethrown from GetAndSavePdf, such as a
                        // non-200 status or the 20-second HttpClient timeout.
                        await _popUpService.Alert("Error showing PDF", "Ok");
                        Logging.GetInstance().Log(Logging.Level.Debug, $"Exception while retieving PDF Statement {statementId}", ex.Message);
                    }
                    finally
                    {
                        // Cleared on every path out of the inner block, so a later call can open a
                        // PDF again.
                        pdfInProgress = false;
                    }
                }
                else
                {
                    Logging.GetInstance().Log(Logging.Level.Debug, $"skipping opening pdf of statement Id {statementId}, because busy showing another pdf");
                }
            }
            finally
            {
                await _navigationService.IsBusy(false);
            }
        }

        /// <summary>
        /// Returns the local path of the PDF, fetching it only when the file is missing, or null
        /// when the statement download fails. The work runs inside Task.Run, so file and network
        /// access start on a thread-pool thread.
        /// </summary>
        public async Task<string> GetAndSavePdf(string pdfUrl, long statementId = 0)
        {
            return await Task.Run<string>(async () =>
            {
                string fileName = statementId == 0 ? flatten(pdfUrl) : $"{statementId}.pdf";

                string pdfLocalPath = Path.Combine(PdfDirectory, fileName);

                // On a cache hit the existing file is returned with no check that it is current.
                if (!CheckIfPdfExistsLocally(fileName))
                {
                    // Any URL containing "http" anywhere goes through HttpClient; every other
                    // value, including null or empty, goes to the statement service.
                    if (!String.IsNullOrEmpty(pdfUrl) && pdfUrl.Contains("http"))
                    {
                        //If not in cache, download and save it
                        using (var httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(20) })
                        {
                            try
                            {
                                var response = await httpClient.GetAsync(pdfUrl);
                                // Only 200 counts as success; any other status, other 2xx codes
                                // included, throws.
                                if (response.StatusCode == HttpStatusCode.OK)
                                {
                                    var content = await response.Content.ReadAsByteArrayAsync();
                                    // The file is written only after the whole body has been read,
                                    // so a failed request leaves no file to be taken for a cache
                                    // hit.
                                    File.WriteAllBytes(pdfLocalPath, content);
                                    return pdfLocalPath;
                                }
                                else
                                {
                                    Logging.GetInstance().Log(Logging.Level.Debug, "Loading PDF failed", response.StatusCode.ToString());
                                    throw new Exception("Loading PDF failed, the target couldn't be reached");
                                }
                            }
                            catch (Exception ex)
                            {
                                Logging.GetInstance().Log(Logging.Level.Debug, ex.Message, ex.StackTrace);
                                // Rethrown after logging so that OpenPdf's catch shows the error
                                // alert.
                                throw;
                            }
                        }
                    }

                    // Reached only when there is no usable URL. If nothing was written, null is
                    // returned instead of the path.
                    if (!await GetGetStatementPdfAsync(statementId, pdfLocalPath))
                    {
                        return null;
                    }
                }
                return pdfLocalPath;
            });
        }

        /// <summary>
        /// Writes the statement PDF from DataSyncService to pdfPath and returns true. It returns
        /// false with nothing written when the ID is 0 (error log, no alert) or when the service
        /// reports failure (alert shown).
        /// </summary>
        private async Task<bool> GetGetStatementPdfAsync(long statementId, string pdfPath)
        {
            bool success = false;
            if (statementId == 0)
            {
                Logging.GetInstance().Log(Logging.Level.Error, $"Statement ID cannot be 0");
                return success;
            }

            var result = await DataSyncService.GetInstance().GetStatementPdfAsync(statementId);

            if (result.Success)
            {
                File.WriteAllBytes(pdfPath, result.Data);
                success = true;
            }
            else
            {
                await _popUpService.Alert("PDF not found. Sorry, the bill you selected is not available to view.\n\nPlease check again tomorrow", "Ok");
            }

            return success;
        }

        /// <summary>
        /// Uses the same "{statementId}.pdf" name that GetAndSavePdf picks for a nonzero ID.
        /// </summary>
        public bool CheckIfStatementExistsLocally(long statementId)
        {
            return CheckIfPdfExistsLocally($"{statementId}.pdf");
        }

        public bool CheckIfPdfExistsLocally(string aUrl)
        {
            bool result = false;
            // The name goes through flatten again; a name such as "123.pdf" comes out unchanged,
            // since it has no "/" or "..", only allowed characters, and a .pdf extension.
            var pdfLocalPath = Path.Combine(PdfDirectory, flatten(aUrl));
            if (File.Exists(pdfLocalPath))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Starts the deletion on a background task and returns at once. A file is kept when its
        /// full path contains the text of any listed ID; a null or empty list deletes every file in
        /// the folder.
        /// </summary>
        public void CleanUpLocalPdfs(IList<long> currentUsedStatementIds)
        {
            Task.Run(() =>
            {
                var pdfsToDelete = Directory.EnumerateFiles(PdfDirectory).Where(p => currentUsedStatementIds == null || !currentUsedStatementIds.Any(s => p.Contains(s.ToString())));
                foreach (var pdf in pdfsToDelete)
                {
                    File.Delete(pdf);
                }
            });
        }

        public static async Task OpenTermsAndConditions()
        {
            var url = ConfigInfo.GetUrl("TermsAndConditionsPdf");
            // This static method gets its instance from the dependency container. statementId
            // stays 0, so the cache name comes from flatten(url).
            var PdfHelper = DependencyInjectionManager.Resolve<PdfHelper>();
            var title = "Terms and conditions";
            await PdfHelper.OpenPdf(url, new Dictionary<string, object>
            {
                {"Title", title},
                {"Email_Subject", title},
                {"Email_Body", title},
                {"Email_Filename", $"LorsaRa_{title}.pdf" }
            });
        }
    }
}
