namespace TorbeRo.Contracts
{
    /// <summary>
    /// The installed app's version; each platform hands it in through DependencyService.
    /// </summary>
    public interface IAppVersionProvider
    {
        string AppVersion { get; }
    }
}
