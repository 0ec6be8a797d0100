/*
 * Delivery channel row tied to an account through AccountId, with an auto-assigned integer Id.
 * Encrypt and Decrypt rewrite Name, Address and Channel in place with CryptoUtil and must stay
 * matched field for field.
 */
using SQLite;
using BralaVik.Helpers;
using System.Diagnostics.CodeAnalysis;

namespace BralaVik.Data.Models
{
    public class AccountDeliveryChannel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string AccountId { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Channel { get; set; }

        public void Encrypt()
        {
            Name = CryptoUtil.Encrypt(Name);
            Address = CryptoUtil.Encrypt(Address);
            Channel = CryptoUtil.Encrypt(Channel);
        }

        public void Decrypt()
        {
            Name = CryptoUtil.Decrypt(Name);
            Address = CryptoUtil.Decrypt(Address);
            Channel = CryptoUtil.Decrypt(Channel);
        }
    }
}
