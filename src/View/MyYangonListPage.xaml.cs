using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Model;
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

        /// <summary>
        /// The repository lets a failed request through: the page then shows no items.
        /// </summary>
        private async void BindEventList(string feed)
        {
            var events = new List<MyYangonEvent>();
            try
            {
                events = (await myYangonRepository.GetAll(feed, DateTime.Now.ToString("yyyy-MM-dd"))).ToList();
            }
            catch (Exception)
            {
            }
            lblMsg.IsVisible = events.Count == 0;
            eventList.ItemsSource = events;
        }
    }
}
