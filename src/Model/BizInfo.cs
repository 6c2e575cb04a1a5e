/*
 * Holds the fields of a free listing as the BusinessInfo form fills them; the lower-case names are
 * what JsonConvert writes and reads, since no attributes rename them.
 */
namespace TorbeRo.Model
{
    /// <summary>
    /// A free listing sent from the BusinessInfo form; the service gives it its id.
    /// </summary>
    public class BizInfo
    {
        /// <summary>
        /// Stays 0 until the service's reply fills it; BusinessInfoRepository returns an empty one
        /// on failure, so 0 marks a failed send.
        /// </summary>
        public int id { get; set; }
        public string business_name { get; set; }
        public string business_name_mm { get; set; }
        public string business_name_mm3 { get; set; }
        public string emails { get; set; }
        public string phones { get; set; }
        public string website { get; set; }
        public string address { get; set; }
        public string postalcode { get; set; }
        public string category_id { get; set; }
        public string category_name { get; set; }
        public string township_id { get; set; }
        public string township { get; set; }
        public string contact_person { get; set; }
        public string contact_phones { get; set; }
        public string contact_email { get; set; }
        public string user_platform { get; set; }
    }
}
