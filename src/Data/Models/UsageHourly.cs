/*
 * A UsageData row with no members of its own; every field is inherited.
 */
namespace BralaVik.Data.Models
{
    public class UsageHourly : UsageData
    {
    }
}
