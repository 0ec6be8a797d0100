namespace BralaVik.Helpers
{
    /// <summary>
    /// Password-based encryption of text.
    /// </summary>
    public interface ICipher
    {
        string Encrypt(string plainText, string password);
        string Decrypt(string encryptedText, string password);
    }
}
