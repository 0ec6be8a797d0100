/*
 * Start-up endpoints: one full base address plus relative route segments for authentication,
 * configuration, tracker rules and help content.
 */
namespace BralaVik.RestClient.Clients
{
    public class ApiInitialisingSignature
    {
        /// <summary>
        /// The only absolute address in these route classes; it ends in a slash and none of the
        /// tags below starts with one, so plain concatenation gives, for example, main/auth/login
        /// with a single separator.
        /// </summary>
        public const string BaseUrlInitialisation = "https://mobilev2.cm01.utility.example/main/";

        /// <summary>
        /// The auth/ group covers login, logout, registration, passcode requests and adding or
        /// removing accounts.
        /// </summary>
        public const string LoginTag = "auth/login";
        public const string LoginModeTag = "auth/loginmode";
        public const string LogoutTag = "auth/logout";
        public const string PersonalDetailsTag = "auth/personaldetails";
        public const string PreregisterPrepaidTag = "auth/preregisterprepaid";
        public const string RegisterPrepaidTag = "auth/registerprepaid";
        public const string AccountVerifyTag = "auth/accountverify";
        public const string PasscodeRequestTag = "auth/passcoderequest";
        public const string AccountAddTag = "auth/accountadd";
        public const string AccountRemoveTag = "auth/accountremove";

        public const string GetConfigurationTag = "config/get";

        public const string GetTrackerRulesTag = "tracker/rules";

        /// <summary>
        /// The path segment is contactsex, not contacts.
        /// </summary>
        public const string GetContactsTag = "help/contactsex";
        public const string GetFaqTag = "help/faq";
        public const string GetTipsTag = "help/tips";
        public const string GetEnergyTipsTag = "help/energytips";
        public const string GetAppliancesTag = "help/appliances";
        public const string GetHelpMessagesTag = "help/stringtable";
        public const string GetOutageTipsTag = "help/outagetips";
    }
}
