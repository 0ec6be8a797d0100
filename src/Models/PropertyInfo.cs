/*
 * Account and property details for one property, with some values derived on read: PlanType from
 * IsMilaTro, IsActive from the final date and consumer number, and PropertyInfoString from the
 * contract type. The info string is rebuilt on every read, which for MilaTro contracts means a
 * plan repository lookup and a JSON parse each time.
 */
using BralaVik.Data.Models;
using BralaVik.RestClient.HostApiData;
using BralaVik.Services;
using Newtonsoft.Json;
using System;

namespace BralaVik.Models
{
    /// <summary>
    /// Property information
    /// </summary>
    public class PropertyInfo
    {
        public string AccountName { get; set; }
        public string AccountNumber { get; set; }
        public bool ShowOverdue { get; set; }
        public bool ShowTotalOwing { get; set; }
        public double TotalOwing { get; set; }
        public double PrepaidBalance { get; set; }
        public string ConsumerNumber { get; set; }
        public string NMI { get; set; }
        public string Location { get; set; }
        public string Region { get; set; }
        public string Area { get; set; }
        public string PlanCode { get; set; }
        public string RenewableType { get; set; }
        public string LowerPlanCode { get; set; }
        public string PropertyType { get; set; }
        public string ContractType { get; set; }
        public bool IsMilaTro { get; set; }
        public bool IsPrePaid { get; set; }
        /// <summary>
        /// Only "MP" or empty; this is derived from IsMilaTro alone, not from ContractType.
        /// </summary>
        public string PlanType { get { return IsMilaTro ? "MP" : ""; } }
        public string PropertyInfoString { get { return CreatePropertyInfoString(); } }
        public System.Collections.Generic.List<global::BralaVik.RestClient.HostApiData.PropertyConcessionCard> ConcessionCards { get; set; }
        public bool IsSelected { get; set; }
        public bool ShowHeader { get; set; }
        public string PeakStatusText { get; set; }
        public string PeakStatusTime { get; set; }
        public int PeakHourStart { get; set; }
        public int PeakHourEnd { get; set; }
        public DateTime? FinalDate { get; set; }
        public DateTime? EntryDate { get; set; }
        /// <summary>
        /// False once FinalDate is set and has passed; otherwise active only with a non-empty
        /// ConsumerNumber. Example: a FinalDate of yesterday gives false even with a consumer
        /// number, while no FinalDate and ConsumerNumber "123" gives true.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (FinalDate.HasValue && !(FinalDate >= DateTime.Now))
                    return false;
                else
                    return !String.IsNullOrEmpty(ConsumerNumber);
            }
        }
        public int[] PeakSeasonMonth { get; set; }

        public global::BralaVik.RestClient.HostApiData.PlanHistory[] PlanHistory { get; set; }

        /// <summary>
        /// Creates a user friendly property info string based on the plan code
        /// </summary>
        /// <returns>The plan information</returns>
        private string CreatePropertyInfoString()
        {
            // Stays as the result for unlisted contract types, including null, and for MilaTro
            // plans whose JSON is missing.
            string result = "Unknown contract type";
            switch (ContractType)
            {
                case "Prepaid":
                    result = "Plan Pre-paid";
                    break;
                case "MilaTro":
                {
                    // Finds the plan by PlanCode and shows the DisplayName parsed from its
                    // MilaTroJson; a plan that is not found or has empty JSON leaves the fallback
                    // text.
                    Data.Models.Plan plan = DataRepositoryService.PlanRepository.GetByPlanCode(PlanCode);
                    string planJson = plan?.MilaTroJson;
                    if (!string.IsNullOrEmpty(planJson))
                    {
                        Models.MilaTro milaTroPlan = JsonConvert.DeserializeObject<Models.MilaTro>(planJson);
                        result = $"Plan {milaTroPlan?.DisplayName}";
                    }
                    break;
                }
                case "Credit":
                    // Needs at least two characters. Example: PlanCode "A1X" gives "Tariff A1",
                    // while null, empty or a single character gives the no-plan-code message.
                    if (PlanCode?.Length > 1)
                        result = $"Tariff {PlanCode.Substring(0, 2)}";
                    else
                        result = "No plan code for contract type credit";
                    break;
            }
            return result;
        }

    }
}
