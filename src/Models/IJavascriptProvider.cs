namespace BralaVik.Models
{
    /// <summary>
    /// Script injected into an internal web page once it has loaded.
    /// </summary>
    public interface IJavascriptProvider
    {
        string GetJavascript();
    }
}
