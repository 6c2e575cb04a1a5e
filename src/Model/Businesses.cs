using SQLite;

namespace TorbeRo.Model
{
    /// <summary>
    /// A business kept in the local database; the ads sync fills it, and the extras from the
    /// package (photos, hours, map...) are kept as the text the service sent.
    /// </summary>
    public class Businesses
    {
        [PrimaryKey]
        public int Business_ID { get; set; }
        public string Name { get; set; }
        public string Name_Myanmar { get; set; }
        public string Name_Myanmar3 { get; set; }
        public string Address { get; set; }
        public string Township_ID { get; set; }
        public string Township { get; set; }
        public int Points { get; set; }
        public int Code_Order { get; set; }
        public string Website { get; set; }
        public string Logo { get; set; }
        public string Phones { get; set; }
        public string Emails { get; set; }
        public string Photos { get; set; }
        public string Specialization { get; set; }
        public string WorkingHour { get; set; }
        public string SocialProfile { get; set; }
        public string GoogleMap { get; set; }
        public string VideoLink { get; set; }
        public string ProductService { get; set; }
        public string BusinessProfile { get; set; }
    }
}
