using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TorbeRo.Model;

namespace TorbeRo.Repositories
{
    /// <summary>
    /// Townships from the local database, or from the web service by name and state.
    /// </summary>
    public class TownshipRepository : BaseRepository
    {
        private const string Url = "http://api.listings.example/api/Township/?keyID=YOUR_API_KEY&Name={0}&DivisionID={1}";

        //Townships From Local SQL Lite
        public async Task<IEnumerable<Townships>> GetAllTownshipAsync()
        {
            try
            {
                return await conn.Table<Townships>().OrderBy(t => t.Name).ToListAsync();
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            return Enumerable.Empty<Townships>();
        }

        //Townships From API; an empty name or state leaves that filter out
        public async Task<IEnumerable<Township>> GetAllTownshipsAsyncApi(string name, string divisionID)
        {
            try
            {
                var json = await CreateHttpClient().GetStringAsync(string.Format(Url, Uri.EscapeDataString(name ?? ""), Uri.EscapeDataString(divisionID ?? "")));
                return JsonConvert.DeserializeObject<IEnumerable<Township>>(json);
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            return Enumerable.Empty<Township>();
        }
    }
}
