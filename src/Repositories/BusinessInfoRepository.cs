using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TorbeRo.Model;

namespace TorbeRo.Repositories
{
    /// <summary>
    /// Sends a free listing to the web service.
    /// </summary>
    public class BusinessInfoRepository : BaseRepository
    {
        private const string Url = "http://api.listings.example/api/FreeListing/?keyID=YOUR_API_KEY";

        // Returns the listing as the service stored it, with its id; on failure id is 0.
        public async Task<BizInfo> InsertFreeListing(BizInfo info)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(info), Encoding.UTF8, "application/json");
                var response = await CreateHttpClient().PostAsync(Url, content);
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<BizInfo>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                StatusMessage = string.Format("Failed to send data. {0}", e.Message);
            }
            return new BizInfo();
        }
    }
}
