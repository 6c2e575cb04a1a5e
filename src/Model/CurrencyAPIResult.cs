using System.Collections.Generic;

namespace TorbeRo.Model
{
    /// <summary>
    /// The central bank's latest exchange rates: kyats for one unit of each currency.
    /// </summary>
    public class CurrencyAPIResult
    {
        public string info { get; set; }
        public string description { get; set; }
        public string timestamp { get; set; }
        public Dictionary<string, string> rates { get; set; }
    }
}
