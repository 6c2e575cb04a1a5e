using SQLite;

namespace TorbeRo.Model
{
    /// <summary>
    /// A township of the local database, in its state or region (Divisions).
    /// </summary>
    public class Townships
    {
        [PrimaryKey]
        public string Township_ID { get; set; }
        public string Name { get; set; }
        public string Name_Myanmar { get; set; }
        public string Name_Myanmar3 { get; set; }
        public string Division_ID { get; set; }
    }

    public class Divisions
    {
        [PrimaryKey]
        public string Division_ID { get; set; }
        public string Name { get; set; }
    }
}
