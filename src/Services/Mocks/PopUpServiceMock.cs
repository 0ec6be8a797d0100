/*
 * Imitates pop-ups without drawing anything. Each alert or choice sets ShowPopUpAlert and then
 * waits in a 200 ms polling loop until ConfirmPopUp or CancelPopUp clears the flag, which lets
 * another caller act as the user. The content and button texts are neither stored nor read.
 */
using System.Threading.Tasks;
using BralaVik.Services.Interfaces;
using Xamarin.Forms;

namespace BralaVik.Services.Mocks
{
    public class PopUpServiceMock : IPopUpService
    {
        public const int InputPollingTimeMs = 200;

        public string PopUpContent { get; set; }

        public FormattedString FormattedPopUpContent { get; set; }

        public bool ShowPopUpAlert { get; set; }

        /// <summary>
        /// Set by CancelPopUp and cleared by ConfirmPopUp. If ShowPopUpAlert is cleared some other
        /// way, Choice reads the value left by the previous answer.
        /// </summary>
        public bool IsDeclined { get; set; }


        public async Task Alert(string content, string acceptText = "Ok")
        {
            ShowPopUpAlert = true;
            await WaitForConfirmation();
        }

        public async Task AlertHtml(string content, string acceptText = "Ok")
        {
            ShowPopUpAlert = true;
            await WaitForConfirmation();
        }

        public async Task Alert(FormattedString content, string acceptText = "Ok")
        {
            ShowPopUpAlert = true;

            await WaitForConfirmation();
        }

        public async Task<bool> Choice(string content, string acceptText, string declineText)
        {
            ShowPopUpAlert = true;
            await WaitForConfirmation();
            // False when CancelPopUp ended the wait, true after ConfirmPopUp.
            return !IsDeclined;
        }

        public Task CancelPopUp()
        {
            IsDeclined = true;
            ShowPopUpAlert = false;
            return Task.FromResult(true);
        }

        public Task ConfirmPopUp()
        {
            IsDeclined = false;
            ShowPopUpAlert = false;
            return Task.FromResult(true);
        }

        /// <summary>
        /// If nothing clears ShowPopUpAlert, the returned task never completes. After a clear, the
        /// wait ends within about one polling interval.
        /// </summary>
        private async Task WaitForConfirmation()
        {
            while (ShowPopUpAlert)
            {
                await Task.Delay(InputPollingTimeMs);
            }
        }

        public async Task<string> DisplayActionSheet(string title, string cancel,
                                                     string destruction, params string[] items)
        {
            // Always returns an empty string without waiting, so no item ever counts as picked.
            return string.Empty;
        }
    }
}
