/*
 * Single prepaid route segment for the balance, the same text as the billing balance tag.
 */
namespace BralaVik.RestClient.Clients
{
    public class ApiPrepaidSignature
    {
        public const string Balance = "balance";
    }
}
