/*
 * Appliance category row with a string key, display name, default energy percentage and sort
 * order.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;

namespace BralaVik.Data.Models
{
    public class ApplianceCategory
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public int DefaultEnergyPercent { get; set; }
        public int Order { get; set; }
    }
}
