using SQLite;

namespace TorbeRo.Model
{
    /// <summary>
    /// The progress of one kind of ads sync: the date window ("yyyy-MM-dd") last worked on and
    /// how far it got.
    /// </summary>
    public class BackgroundSync
    {
        [PrimaryKey]
        public int ID { get; set; }
        public int UpdatedType { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public int TotalCount { get; set; }
        public int UpdatedCount { get; set; }
    }

    public enum BackgroundUpdatedType
    {
        Business_Ads = 1,
        BizCat_Ads = 2
    }
}
