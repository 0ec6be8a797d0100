/*
 * SQLite table whose only column is an auto-incremented integer key.
 */
using SQLite;
using System.Diagnostics.CodeAnalysis;

namespace BralaVik.Data.Models
{
    public class AppSettings
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
    }
}
