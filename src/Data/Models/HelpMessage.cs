namespace BralaVik.Data.Models
{
    /// <summary>
    /// One entry of the help string table: Name is the key, Content its text.
    /// </summary>
    public class HelpMessage
    {
        public string Name { get; set; }
        public string Content { get; set; }
    }
}
