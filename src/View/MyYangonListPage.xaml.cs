using System;
using System.Linq;
using TorbeRo.Repositories;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorbeRo.View
{
    /// <summary>
    /// Today's items of one My Yangon feed: "events", "promotions" or "movies".
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyYangonListPage : ContentPage
    {
        MyYangonRepository myYangonRepository = new MyYangonRepository();

        public MyYangonListPage(string feed)
        {
            InitializeComponent();
            Title = char.ToUpper(feed[0]) + feed.Substring(1);
            BindEventList(feed);
        }

        private async void BindEventList(string feed)
        {
            var events = (await myYangonRepository.GetAll(feed, DateTime.Now.ToString("yyyy-MM-dd"))).ToList();
            lblMsg.IsVisible = events.Count == 0;
            eventList.ItemsSource = events;
        }
    }
}
