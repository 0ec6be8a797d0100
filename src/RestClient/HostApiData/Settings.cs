namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Concession settings.
    /// </summary>
    public class Settings
    {
        public int MaxCardsPerNMI { get; set; }
    }
}
