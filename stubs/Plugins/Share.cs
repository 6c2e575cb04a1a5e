// Stand-in for the Plugin.Share package (not served here): the browser is the phone's, so the URL
// goes to Device.OpenUri.
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Plugin.Share
{
    public class Share
    {
        public Task<bool> OpenBrowser(string url)
        {
            Device.OpenUri(new Uri(url));
            return Task.FromResult(true);
        }
    }

    public static class CrossShare
    {
        public static Share Current { get; } = new Share();
    }
}
