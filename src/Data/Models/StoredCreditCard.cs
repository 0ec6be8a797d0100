using System;
using Xamarin.Forms;

namespace BralaVik.Data.Models
{
    /// <summary>
    /// A card stored for an account, known to the payment provider by its Token.
    /// </summary>
    public class StoredCreditCard
    {
        public string Token { get; set; }
        public string AccountNumber { get; set; }
        public string CardType { get; set; }
        public string NameOnCard { get; set; }
        public string ScrambledCardNumber { get; set; }
        public DateTime ExpiryDate { get; set; }

        /// <summary>
        /// The card scheme's logo, picked by CardType; every type other than MasterCard shows the
        /// Visa logo.
        /// </summary>
        public ImageSource Icon()
        {
            if (CardType != null && CardType.ToLower().Contains("master"))
                return ImageSource.FromResource("BralaVik.Images.CreditCards.mastercardlogo.png", typeof(StoredCreditCard));
            return ImageSource.FromResource("BralaVik.Images.CreditCards.visalogo.png", typeof(StoredCreditCard));
        }
    }
}
