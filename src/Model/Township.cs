namespace TorbeRo.Model
{
    /// <summary>
    /// A township as the web service gives it.
    /// </summary>
    public class Township
    {
        public string Township_ID { get; set; }
        public string Name { get; set; }
        public string Name_Myanmar { get; set; }
        public string Name_MyanmarZ { get; set; }
    }

    /// <summary>
    /// A state or region as the web service gives it.
    /// </summary>
    public class MDivisions
    {
        public string division_id { get; set; }
        public string Division { get; set; }
        public string DivisionMM { get; set; }
        public string DivisionMMZ { get; set; }
    }
}
