/*
 * Describes one account as read from JSON, with two nested types: Address for the postal address
 * and DeliveryChannel for each statement delivery option. Properties holds the account's supply
 * points as AccountProperty items.
 */
using System;
using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// One account of the logged-in user, as sent by account/get.
    /// </summary>
    public class DataSyncAccountResponse
    {
        public string Id { get; set; }
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        public string ParentAccount { get; set; }
        public string PaymentNumber { get; set; }
        /// <summary>
        /// Nullable, so the JSON may leave the payment extension date out.
        /// </summary>
        public DateTime? PaymentExtension { get; set; }
        public string Location { get; set; }
        public string ABN { get; set; }
        public string GstNumber { get; set; }
        public Address PostalAddress { get; set; }
        /// <summary>
        /// Stays null when the JSON has no Properties member, because nothing here initializes it.
        /// </summary>
        public List<AccountProperty> Properties { get; set; }
        public List<DeliveryChannel> DeliveryChannels { get; set; }
        public string PayAsYouGoPaymentType { get; set; }
        public string PayByDueDatePaymentType { get; set; }

        /// <summary>
        /// Keeps the postal address as separate parts, including PO box and lot, rather than as one
        /// line. PostCode is text.
        /// </summary>
        public class Address
        {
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
        }

        /// <summary>
        /// A way statements are delivered; Selected marks the account's current one.
        /// </summary>
        public class DeliveryChannel
        {
            public string Name { get; set; }
            public string Address { get; set; }
            public string Channel { get; set; }
            public bool Selected { get; set; }
        }
    }
}
