using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TorbeRo.Model;

namespace TorbeRo.Repositories
{
    /// <summary>
    /// Asks the web service for the latest app version.
    /// </summary>
    public class VersionRepository : BaseRepository
    {
        private const string Url = "http://api.listings.example/api/Version/?keyID=YOUR_API_KEY";

        // On failure an empty reply, so no update is offered.
        public async Task<VersionInfo> GetVersion()
        {
            try
            {
                var json = await CreateHttpClient().GetStringAsync(Url);
                return JsonConvert.DeserializeObject<VersionInfo>(json);
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            return new VersionInfo();
        }
    }
}
