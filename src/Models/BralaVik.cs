/*
 * Plan data: a plan code with property and plan types, and optional MilaTro details giving
 * allowance, discounts and payment amounts.
 */
namespace BralaVik.Models
{
    /// <summary>
    /// A bralavik
    /// </summary>
    public class BralaVik
    {
        public string PlanCode { get; set; }
        public string PropertyType { get; set; }
        public string PlanType { get; set; }
        public MilaTro MilaTro { get; set; }
    }
    public class MilaTro
    {
        public string DisplayName { get; set; }
        public double PeakAllowance { get; set; }
        /// <summary>
        /// Starts as three zeros, so it is not null until replaced.
        /// </summary>
        public double[] Discounts { get; set; } = new double[3];
        public double MonthlyPayment { get; set; }
        public double AnnualPayment { get; set; }
    }
}
