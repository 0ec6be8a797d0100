using Xamarin.Forms;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// A bank account stored for direct debits of an account, known by its Token.
    /// </summary>
    public class StoredBankAccount
    {
        public string Token { get; set; }
        public string AccountNumber { get; set; }
        public string BankName { get; set; }
        public string BankAccountName { get; set; }
        public string BSB { get; set; }
        public string BankAccountNumber { get; set; }

        public ImageSource Icon()
        {
            return ImageSource.FromResource("BralaVik.Images.CreditCards.bankaccountlogo.png", typeof(StoredBankAccount));
        }
    }
}
