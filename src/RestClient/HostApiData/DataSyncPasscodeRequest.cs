/*
 * Passcode request built from public fields rather than properties.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncPasscodeRequest
    {
        public string RegistrationToken;
        public string PasscodeType;
        public string MessagePrefix;
        public string MessagePostfix;
    }
}
