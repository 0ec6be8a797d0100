namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// Interval length of usage data; sent and received as its name.
    /// </summary>
    public enum AggregateResolution
    {
        Hourly,
        Daily,
        Monthly
    }
}
