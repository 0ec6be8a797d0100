namespace BralaVik.Services
{
    /// <summary>
    /// Outcome of one data sync request.
    /// </summary>
    public enum ServerRequestErrorCode
    {
        Ok,
        Busy,
        NoInternet,
        LoggedOutOnly,
        GeneralError,
        DataIsAlreadyUpToDate,
        Timeout,
        ExceptionError
    }
}
