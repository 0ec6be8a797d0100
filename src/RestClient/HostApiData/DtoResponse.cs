namespace BralaVik.RestClient.HostApiData
{
    /// <summary>
    /// A response whose payload is wrapped in a Result member.
    /// </summary>
    public class DtoResponse<T>
    {
        public T Result { get; set; }
    }
}
