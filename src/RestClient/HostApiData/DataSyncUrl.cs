/*
 * Id and Url pair, with sixteen string constants declared in the same class; every constant value
 * equals its identifier except TermsAndConditions.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncUrl
    {
        /// <summary>
        /// The constants are static, so they are not part of each instance's data alongside Id and
        /// Url.
        /// </summary>
        public string Id { get; set; }
        public string Url { get; set; }

        public const string PayNow = "PayNow";
        /// <summary>
        /// The value ends in Pdf, unlike the identifier.
        /// </summary>
        public const string TermsAndConditions = "TermsAndConditionsPdf";
        public const string MyAccountRegister = "MyAccountRegister";
        public const string MyAccountLogin = "MyAccountLogin";
        public const string MyAccountPasswordRecovery = "MyAccountPasswordRecovery";
        public const string GeneralEnquiries = "GeneralEnquiries";
        public const string ReportAFault = "ReportAFault";
        public const string MakeAClaim = "MakeAClaim";
        public const string FAQs = "FAQs";
        public const string PrivacyPolicy = "PrivacyPolicy";
        public const string Concessions = "Concessions";
        /// <summary>
        /// Separate from TermsAndConditions above, which has a different value.
        /// </summary>
        public const string MyAccountTermsAndConditions = "MyAccountTermsAndConditions";
        public const string PaymentExtension = "PaymentExtension";
        public const string DirectDebitPayments = "DirectDebitPayments";
        public const string EnergyAustralianGovernment = "EnergyAustralianGovernment";
        public const string EmergencyWA = "EmergencyWA";
    }
}
