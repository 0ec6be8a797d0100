/*
 * Holds one setting: the maximum number of concession cards per NMI.
 */
namespace BralaVik.Data.Models
{
    public class ConcessionSettings
    {
        public int MaxCardsPerNMI { get; set; }
    }
}
