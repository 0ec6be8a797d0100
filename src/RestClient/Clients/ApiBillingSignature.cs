/*
 * Route segments for billing calls, grouped by account, concession, plan, statement and payment
 * topics; none starts or ends with a slash.
 */
namespace BralaVik.RestClient.Clients
{
    public class ApiBillingSignature
    {
        public const string AccountsTag = "account/get";
        public const string AccountPaymentVerifyTag = "account/verify";

        public const string ConcessionCardVerifyTag = "concession/cardverify";
        public const string ConcessionCardUpdateTag = "concession/cardupdate";
        public const string ConcessionTag = "concession/get";

        public const string PlansTag = "plan/get";
        public const string MilaTroDashboardTag = "milatro/dashboard";
        public const string MilaTroLedgerTag = "milatro/ledger";

        public const string StatementsTag = "statement/get";

        /// <summary>
        /// Singular receipt, unlike ApiPaymentSignature.ReceiptsTag, which is the plural receipts.
        /// </summary>
        public const string ReceiptsTag = "receipt";
        /// <summary>
        /// Same text as ApiPrepaidSignature.Balance.
        /// </summary>
        public const string BillingBalanceTag = "balance";
        public const string TransactionsTag = "transactions";
        /// <summary>
        /// Sits under statement/ like StatementsTag but ends in report.
        /// </summary>
        public const string StatementPdfLinkTag = "statement/report";
        public const string PaymentArrangementTag = "payment/arrangements";
    }
}
