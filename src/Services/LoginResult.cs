namespace BralaVik.Services
{
    /// <summary>
    /// Outcome of a login. LoginFailedOldStyle is a failure for which the back end gives no attempt
    /// count.
    /// </summary>
    public enum LoginResult
    {
        Successful,
        LoginFailedTryAgain,
        LoginAttemptExceeded,
        LoginFailedOldStyle,
        UnknownError
    }
}
