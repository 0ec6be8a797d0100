/*
 * Fills a configured JavaScript snippet with the primary account's payment number and a suggested
 * amount to pay. The result can pre-populate a payment page; an empty or missing snippet is
 * returned unchanged.
 */
using BralaVik.Helpers;
using System;
using System.Linq;

namespace BralaVik.Models
{
    public class BamboraJavascriptProvider : IJavascriptProvider
    {
        public BamboraJavascriptProvider()
        {
        }

        public string GetJavascript()
        {
            var result = ConfigInfo.LookupHelpMessage("IPPayments_InjectFieldsJS");

            if (!string.IsNullOrEmpty(result))
            {
                var paymentNumber = SessionInfo.PrimaryAccount.PaymentNumber;
                // Logged-out or anonymous sessions get 0, which the check below turns into an
                // empty amount.
                var amountToPay = SessionInfo.UserInfo.IsLoggedOut || SessionInfo.IsAnonymous ? 0 : CalculateAmountToPay();
                var amounToPayStr = amountToPay.ToString("0.00");

                // Amounts at or below 0.01 leave the placeholder empty; for example, 0.01 formats
                // as "0.01" but is still blanked.
                if (amountToPay <= 0.01)
                    amounToPayStr = "";

                result = result.Replace("#PaymentNumber#", paymentNumber ?? "");
                result = result.Replace("#Amount#", amounToPayStr);
            }
            return result;
        }
        
		/// <summary>
		/// Takes the first source that applies: the first future arrangement's amount (0 if none),
		/// then the overdue balance under an extension, then a positive total owing; otherwise 0.
		/// </summary>
		private double CalculateAmountToPay()
        {
            var result = 0.0;

            if (SessionInfo.PrimaryAccount.HasPaymentArrangement)
            {
                result = SessionInfo.PrimaryAccount.FuturePaymentArrangements.FirstOrDefault()?.Amount ?? 0;
            }
            else if (SessionInfo.PrimaryAccount.HasPaymentExtension)
            {
                result = SessionInfo.PrimaryAccount.Overdue;
            }
            else if (SessionInfo.PrimaryAccountTotalOwing.IsPositive())
            {
                result = SessionInfo.PrimaryAccountTotalOwing;
            }

			return result;
        }
    }
}
