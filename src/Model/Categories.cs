/*
 * A category row of the local database, keyed by its text Category_ID; BaseRepository seeds six.
 */
using SQLite;

namespace TorbeRo.Model
{
    public class Categories
    {
        [PrimaryKey]
        public string Category_ID { get; set; }
        public string Name { get; set; }
        public string Name_Myanmar { get; set; }
        public string Name_Myanmar3 { get; set; }
    }
}
