namespace TorbeRo.Model
{
    /// <summary>
    /// An item of the event feed (events, promotions or movies), dates as "yyyy-MM-dd".
    /// </summary>
    public class MyYangonEvent
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string Venue { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }
}
