using SQLite;

namespace TorbeRo.Model
{
    /// <summary>
    /// Links a business to a category; Main is 1 for the business's main category.
    /// </summary>
    public class BusinessCategory
    {
        [PrimaryKey]
        public int BizCat_ID { get; set; }
        public int Business_ID { get; set; }
        public string Category_ID { get; set; }
        public int Main { get; set; }
    }
}
