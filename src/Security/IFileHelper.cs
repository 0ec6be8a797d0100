namespace BralaVik.Security
{
    /// <summary>
    /// File handling of the platform.
    /// </summary>
    public interface IFileHelper
    {
        /// <summary>
        /// Excludes the app's files from device backups.
        /// </summary>
        void SkipAllFileBackup();
    }
}
