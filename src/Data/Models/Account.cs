/*
 * Account row stored in SQLite under a string Id, with naming, address, tax and payment fields
 * plus a raw PropertiesJson string. Encrypt and Decrypt rewrite four fields in place. A caller
 * encrypts before writing the row and decrypts after reading it. Calling either method twice in a
 * row leaves those fields transformed twice.
 */
using SQLite;
using System;
using BralaVik.Helpers;
using System.Diagnostics.CodeAnalysis;

namespace BralaVik.Data.Models
{
    public class Account
    {
        [PrimaryKey]
        public string Id { get; set; }
        public int CurrentDeliveryChannelId { get; set; }
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        public string ParentAccount { get; set; }
        public string PaymentNumber { get; set; }
        public DateTime? PaymentExtension { get; set; }
        public string Location { get; set; }
        public string GstNumber { get; set; }
        public string ABN { get; set; }
        public string Unit { get; set; }
        public string House { get; set; }
        public string Street { get; set; }
        public string Suburb { get; set; }
        public string Town { get; set; }
        public string PoBox { get; set; }
        public string Lot { get; set; }
        public string Loc { get; set; }
        public string State { get; set; }
        public string PostCode { get; set; }
        public string PropertiesJson { get; set; }
        public string PayByDueDatePaymentType { get; set; }
        public string PayAsYouGoPaymentType { get; set; }

        /// <summary>
        /// Replaces AccountName, Location, ABN and Street with their CryptoUtil ciphertext, while
        /// Unit, House, Suburb, PostCode and the other fields stay as they are. Decrypt lists the
        /// same four fields, so a field added here must be added there too.
        /// </summary>
        public void Encrypt()
        {
            AccountName = CryptoUtil.Encrypt(AccountName);
            Location = CryptoUtil.Encrypt(Location);
            ABN = CryptoUtil.Encrypt(ABN);
            Street = CryptoUtil.Encrypt(Street);
        }

        public void Decrypt()
        {
            AccountName = CryptoUtil.Decrypt(AccountName);
            Location = CryptoUtil.Decrypt(Location);
            ABN = CryptoUtil.Decrypt(ABN);
            Street = CryptoUtil.Decrypt(Street);
        }
    }
}
