/*
 * Fetches division records from a web service, optionally narrowed by name, with no local database
 * step. A null or empty name is sent as an empty Name value. Otherwise the name goes into the
 * query string as given. Any failure sets StatusMessage and yields an empty sequence.
 */
using TorbeRo.Model;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Connectivity;

namespace TorbeRo.Repositories
{
    public class DivisionRepository : BaseRepository
    {
        private const string Url = "http://api.listings.example/api/Division/?keyID=YOUR_API_KEY&Name={0}";
        public bool CheckConnection()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                return true;
            }
            else
            {
                return false;
            }

        }
        private HttpClient CreateHttpClient()
        {
            var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return httpClient;
        }
        //Division From API
        public async Task<IEnumerable<MDivisions>> GetAllDivisionsAsyncApi(string divName)
        {
            try
            {

                // No connectivity check comes first, so an offline request fails into the catch
                // below.
                var json = await CreateHttpClient().GetStringAsync(string.Format(Url, string.IsNullOrEmpty(divName) ? "" : divName));
                var result = JsonConvert.DeserializeObject<IEnumerable<MDivisions>>(json);

                return result;
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            return Enumerable.Empty<MDivisions>();
        }


    }
}
