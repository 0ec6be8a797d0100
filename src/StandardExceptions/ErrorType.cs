namespace StandardExceptions
{
    /// <summary>
    /// Status codes given to exceptions thrown by the app itself.
    /// </summary>
    public enum ErrorType
    {
        BadRequest = BadRequestException.DefaultStatus,
        NoConnection = NoNetworkException.DefaultStatus
    }
}
