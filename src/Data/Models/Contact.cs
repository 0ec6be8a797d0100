/*
 * A contact stored as a SQLite row with an auto-incremented Id, whose Name and Value are
 * transformed in place through CryptoUtil.
 */
using BralaVik.Helpers;
using SQLite;

namespace BralaVik.Data.Models
{
    public class Contact
    {
        /// <summary>
        /// Only Name and Value are changed, and calling this twice encrypts the ciphertext again,
        /// so calls should alternate with Decrypt.
        /// </summary>
        public void Encrypt()
        {
            Name = CryptoUtil.Encrypt(Name);
            Value = CryptoUtil.Encrypt(Value);
        }

        public void Decrypt()
        {
            Name = CryptoUtil.Decrypt(Name);
            Value = CryptoUtil.Decrypt(Value);
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        public string ContactType { get; set; }
        public string Value { get; set; }
        public string AdditionalDetails { get; set; }
        public int Order { get; set; }

        public string Topic { get; set; }
    }
}
