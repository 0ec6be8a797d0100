/*
 * A help-string record pairs StringName with StringContent, and nested structs group key strings
 * by area: feedback, headline, account pages, tooltips and outages. The structs hold only
 * constants, so they serve purely as naming scopes and carry no data. Almost every constant value
 * equals its identifier, but two tooltip keys add a PrePaid_ prefix, so code must use the constant
 * itself rather than retype the identifier text.
 */
namespace BralaVik.RestClient.HostApiData
{
    public class DataSyncHelpMessageResponse
    {
        /// <summary>
        /// Explicit empty constructor; it behaves like the default one and leaves both strings
        /// null.
        /// </summary>
        public DataSyncHelpMessageResponse()
        {
        }

        /// <summary>
        /// Lookup name for an entry; neither string has a default value, so both start null.
        /// </summary>
        public string StringName { get; set; }
        public string StringContent { get; set; }

        /// <summary>
        /// Struct used only as a scope for one feedback key.
        /// </summary>
        public struct Feedback
        {
            /// <summary>
            /// Value repeats the identifier, underscore included.
            /// </summary>
            public const string Feedback_TopicList = "Feedback_TopicList";
        }                  

        /// <summary>
        /// Scope for the headline tiles key.
        /// </summary>
        public struct HeadLine
        {
            public const string HeadlineTiles = "HeadlineTiles";
        }

        /// <summary>
        /// Keys for account pages, mostly in HTML and JS pairs; several entries, from Concessions
        /// through Login, exist only as JS keys with no HTML partner.
        /// </summary>
        public struct MyAccountAutoLogin
        {
            public const string MyAccount_PasswordResetHTML = "MyAccount_PasswordResetHTML";
            public const string MyAccount_PasswordResetJS = "MyAccount_PasswordResetJS";
            public const string MyAccount_UpdateDetailsHTML = "MyAccount_UpdateDetailsHTML";
            public const string MyAccount_UpdateDetailsJS = "MyAccount_UpdateDetailsJS";
            public const string MyAccount_RequestExtentionHTML = "MyAccount_RequestExtentionHTML";
            public const string MyAccount_RequestExtentionJS = "MyAccount_RequestExtentionJS";
            public const string MyAccount_ChangeContactDetailsHTML = "MyAccount_ChangeContactDetailsHTML";
            public const string MyAccount_ChangeContactDetailsJS = "MyAccount_ChangeContactDetailsJS";
            public const string MyAccount_ChangeEmailAddressHTML = "MyAccount_ChangeEmailAddressHTML";
            public const string MyAccount_ChangeEmailAddressJS = "MyAccount_ChangeEmailAddressJS";
            public const string MyAccount_ChangePostalAddressHTML = "MyAccount_ChangePostalAddressHTML";
            public const string MyAccount_ChangePostalAddressJS = "MyAccount_ChangePostalAddressJS";
            public const string MyAccount_ChangeStatementDeliveryHTML = "MyAccount_ChangeStatementDeliveryHTML";
            public const string MyAccount_ChangeStatementDeliveryJS = "MyAccount_ChangeStatementDeliveryJS";
            public const string MyAccount_SavingsCalculatorHTML = "MyAccount_SavingsCalculatorHTML";
            public const string MyAccount_SavingsCalculatorJS = "MyAccount_SavingsCalculatorJS";
            public const string MyAccount_WaysToSaveHTML = "MyAccount_WaysToSaveHTML";
            public const string MyAccount_WaysToSaveJS = "MyAccount_WaysToSaveJS";
            public const string MyAccount_MovingInBusHTML = "MyAccount_MovingInBusHTML";
            public const string MyAccount_MovingInBusJS = "MyAccount_MovingInBusJS";
            public const string MyAccount_MovingInResHTML = "MyAccount_MovingInResHTML";
            public const string MyAccount_MovingInResJS = "MyAccount_MovingInResJS";
            /// <summary>
            /// Pairs with MovingOutResJS below, whose name adds Res.
            /// </summary>
            public const string MyAccount_MovingOutHTML = "MyAccount_MovingOutHTML";
            public const string MyAccount_MovingOutResJS = "MyAccount_MovingOutResJS";
            public const string MyAccount_ConcessionsLoggedInHTML = "MyAccount_ConcessionsLoggedInHTML";
            public const string MyAccount_ConcessionsLoggedInJS = "MyAccount_ConcessionsLoggedInJS";
            public const string MyAccount_AddAccountHTML = "MyAccount_AddAccountHTML";
            public const string MyAccount_AddAccountJS = "MyAccount_AddAccountJS"; 
            public const string MyAccount_RemoveAccountHTML = "MyAccount_RemoveAccountHTML";
            public const string MyAccount_RemoveAccountJS = "MyAccount_RemoveAccountJS";
            /// <summary>
            /// JS-only key, separate from the ConcessionsLoggedIn pair above.
            /// </summary>
            public const string MyAccount_ConcessionsJS = "MyAccount_ConcessionsJS";
            public const string MyAccount_FaultsOutagesJS = "MyAccount_FaultsOutagesJS";
            public const string MyAccount_ReportAFaultJS = "MyAccount_ReportAFaultJS";
            public const string MyAccount_MakeAClaimJS = "MyAccount_MakeAClaimJS";
            public const string MyAccount_FeedbackJS = "MyAccount_FeedbackJS";
            public const string MyAccount_RegisterMyAccountJS = "MyAccount_RegisterMyAccountJS";
            public const string MyAccount_TermsAndConditionsJS = "MyAccount_TermsAndConditionsJS";
            public const string MyAccount_FindMilaTroPlanJS = "MyAccount_FindMilaTroPlanJS";
            public const string MyAccount_LoginJS = "MyAccount_LoginJS";
        }

        /// <summary>
        /// Tooltip keys; only the last two have values that differ from their identifiers.
        /// </summary>
        public struct ToolTipMessages
        {
            public const string NotifyProjectBillTooltip = "NotifyProjectBillTooltip";
            public const string EstimatedProjectBillTooltip = "EstimatedProjectBillTooltip";
            public const string UsageDataTooltip = "UsageDataTooltip";
            public const string ApplianceCalculatorToolTip = "ApplianceCalculatorToolTip";
            /// <summary>
            /// The value is PrePaid_EstimatedDaysTooltip, so searching for the identifier text
            /// alone misses it.
            /// </summary>
            public const string EstimatedDaysTooltip = "PrePaid_EstimatedDaysTooltip";
            /// <summary>
            /// Its value also carries the PrePaid_ prefix.
            /// </summary>
            public const string Cost24HoursTooltip = "PrePaid_Cost24HoursTooltip";
        }

        /// <summary>
        /// Scope for the outage emergency text key.
        /// </summary>
        public struct Outages
        {
            public const string OutageTipEmergencyText = "OutageTipEmergencyText";
        }
    }
}
