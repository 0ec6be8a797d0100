/*
 * Logs a user in with a device id, a login and a password, and logs the user out.
 */
using System.Threading.Tasks;

namespace BralaVik.Services.Interfaces
{
    public interface IAuthenticationService
    {
        Task<LoginResult> LoginAsync(string deviceUid, string userLogin, string password);
        Task LogoutAsync();
    }
}
