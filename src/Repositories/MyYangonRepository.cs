/*
 * Fetches events from a web feed by name and date when the device is online, and returns an empty
 * sequence when offline. GetAll catches nothing, so request and JSON errors reach its caller, and
 * there is no StatusMessage to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TorbeRo.Model;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Plugin.Connectivity;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;

namespace TorbeRo.Repositories
{
    public class MyYangonRepository
    {
        private const string Url = "http://api.eventfeed.example/{0}/{1}"; //BusinessName, Date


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

        public async Task<IEnumerable<MyYangonEvent>> GetAll(string name, string date)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // name and date fill the two path segments exactly as passed, with no escaping.
                var json = await CreateHttpClient().GetStringAsync(string.Format(Url, name, date));
                var result = JsonConvert.DeserializeObject<IEnumerable<MyYangonEvent>>(json);
                return result;
            }
               
            return Enumerable.Empty<MyYangonEvent>();
        }          

        private HttpClient CreateHttpClient()
        {
            var httpClient = new HttpClient();
            httpClient.DefaultRequestHeaders.Accept.Clear();
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return httpClient;
        }

    }
}
