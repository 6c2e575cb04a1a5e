/*
 * Holds one business of a result list in flat form: names and category names each in three forms,
 * and the extras (website, social profile, e-mails, map, hours) as plain text rather than the
 * lists of BusinessApiDTO.
 */
namespace TorbeRo.Model
{
    /// <summary>
    /// A row of BusinessRepository's local searches, and of the old API that tops them up.
    /// </summary>
    public class BusinessesDTO
    {
        public int Business_ID { get; set; }
        public string Name { get; set; }
        public string Name_Myanmar { get; set; }
        public string Name_Myanmar3 { get; set; }
        public string Address { get; set; }
        public string Logo { get; set; }
        public string Phones { get; set; }
        public int Points { get; set; }
        public string Township { get; set; }
        public string CatName { get; set; }
        public string CatNameMyanmar { get; set; }
        public string CatNameMyanmar3 { get; set; }
        public string Website { get; set; }
        public string SocialProfile { get; set; }
        public string Emails { get; set; }
        public string GoogleMap { get; set; }
        /// <summary>
        /// Kept as text, like WorkingHour in Businesses.
        /// </summary>
        public string WorkingHour { get; set; }
    }
}
