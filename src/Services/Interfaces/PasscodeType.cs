namespace BralaVik.Services.Interfaces
{
    /// <summary>
    /// How a registration passcode is sent to the user; sent as its name.
    /// </summary>
    public enum PasscodeType
    {
        Email,
        Sms
    }
}
