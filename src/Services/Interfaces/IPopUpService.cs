using System.Threading.Tasks;
using Xamarin.Forms;

namespace BralaVik.Services.Interfaces
{
    /// <summary>
    /// The app's own alert and choice pop-ups. Every call completes when the user has answered.
    /// </summary>
    public interface IPopUpService
    {
        Task Alert(string content, string acceptText = "Ok");
        Task Alert(FormattedString content, string acceptText = "Ok");
        Task AlertHtml(string content, string acceptText = "Ok");
        /// <summary>
        /// True when the accept button was chosen.
        /// </summary>
        Task<bool> Choice(string content, string acceptText = "Yes", string declineText = "No");
        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] items);
        Task CancelPopUp();
        Task ConfirmPopUp();
    }
}
