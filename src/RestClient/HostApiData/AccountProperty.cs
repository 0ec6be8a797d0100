using System;
using System.Collections.Generic;

namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// One property (supply point) of an account, as sent by account/get. It is stored as JSON in
    /// Account.PropertiesJson and mapped one to one onto Models.PropertyInfo.
    /// </summary>
    public class AccountProperty
    {
        public string ConsumerNumber { get; set; }
        public string NMI { get; set; }
        public string Location { get; set; }
        public string Region { get; set; }
        public string Area { get; set; }
        public string PlanCode { get; set; }
        public string LowerPlanCode { get; set; }
        public string RenewableType { get; set; }
        public string PropertyType { get; set; }
        /// <summary>
        /// "Prepaid", "MilaTro" or "Credit".
        /// </summary>
        public string ContractType { get; set; }
        public bool IsMilaTro { get; set; }
        public bool IsPrePaid { get; set; }
        public bool IsActive { get; set; }
        public DateTime? EntryDate { get; set; }
        public DateTime? FinalDate { get; set; }
        public DateTime PlanStart { get; set; }
        public int PeakHourStart { get; set; }
        public int PeakHourEnd { get; set; }
        public int[] PeakSeasonMonth { get; set; }
        public List<PropertyConcessionCard> ConcessionCards { get; set; }
        public PlanHistory[] PlanHistory { get; set; }
    }
}
