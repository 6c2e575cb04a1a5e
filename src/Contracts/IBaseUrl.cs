namespace TorbeRo.Contracts
{
    /// <summary>
    /// The base URL of the app's bundled files, for HTML shown in a WebView; each platform hands
    /// it in through DependencyService.
    /// </summary>
    public interface IBaseUrl
    {
        string Get();
    }
}
