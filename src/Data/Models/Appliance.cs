/*
 * Appliance catalogue row with a string key, a category type, a default count, wattage and minutes
 * of use per day, and a sort Order.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;

namespace BralaVik.Data.Models
{
    public class Appliance
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Name { get; set; }
        public string CategoryType { get; set; }
        public int DefaultAmount { get; set; }
        public double DefaultWattage { get; set; }
        public int DefaultMinutesUsedPerDay { get; set; }
        public int Order { get; set; }
    }
}
