/*
 * A contact record extended with a Path string.
 */
using BralaVik.Data.Models;

namespace BralaVik.Models
{
    public class ContactDetail : Contact
    {
        public string Path { get; set; }
    }
}
