namespace BralaVik.Data.Models
{
    /// <summary>
    /// MainCategoryKey is one of DataSyncOutageTipsResponse.CategoryKey.
    /// </summary>
    public class OutageTipCategory
    {
        public string OutageTipCategoryId { get; set; }
        public string MainCategoryKey { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }
    }
}
