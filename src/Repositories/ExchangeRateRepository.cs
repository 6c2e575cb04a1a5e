/*
 * Reads the latest currency exchange rates from one fixed web endpoint and maps the JSON onto
 * CurrencyAPIResult. No connectivity check comes before the request. Any exception sets
 * StatusMessage and returns a new, empty CurrencyAPIResult, so the caller never sees an exception.
 */
using TorbeRo.Model;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using Plugin.Connectivity;

namespace TorbeRo.Repositories
{
    public class ExchangeRateRepository : BaseRepository
    {
        private const string Url = "http://forex.cbm.gov.mm/api/latest";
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

        //Get CER From API
        public async Task<CurrencyAPIResult> GetLatestCER_FromAPI()
        {
            try
            {
                var json = await CreateHttpClient().GetStringAsync(Url);
                // A JSON null body deserializes to null, which is returned as it is.
                var result = JsonConvert.DeserializeObject<CurrencyAPIResult>(json);

                return result;

            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to retrieve data. {0}", e.Message);
            }
            return new CurrencyAPIResult();
        }
    }
}
