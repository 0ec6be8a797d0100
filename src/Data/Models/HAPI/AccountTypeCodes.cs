namespace BralaVik.Data.Models.HAPI
{
    /// <summary>
    /// The contract types of a property (AccountProperty.ContractType).
    /// </summary>
    public static class AccountTypeCodes
    {
        public const string Credit = "Credit";
        public const string MilaTro = "MilaTro";
        public const string Prepaid = "Prepaid";
    }
}
