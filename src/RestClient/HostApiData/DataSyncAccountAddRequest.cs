/*
 * Carries the registration token, passcode and account password for adding an account.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncAccountAddRequest
    {
        public string RegistrationToken { get; set; }
        public string Passcode { get; set; }
        public string MyAccountPassword { get; set; }
    }
}
