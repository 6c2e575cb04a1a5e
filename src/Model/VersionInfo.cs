namespace TorbeRo.Model
{
    /// <summary>
    /// The latest app version the web service knows of.
    /// </summary>
    public class VersionInfo
    {
        public string Version { get; set; }
    }
}
