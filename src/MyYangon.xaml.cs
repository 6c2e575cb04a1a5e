/*
 * Routes taps to category list pages. Each of the three handlers checks the device's network
 * state. When online, it pushes a MyYangonListPage built with its own category key ("events",
 * "promotions" or "movies") onto this page's navigation stack. When offline, it shows an alert
 * instead. The handlers share no state and differ only in that key.
 */
using Plugin.Connectivity;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorbeRo.View;

namespace TorbeRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyYangon : ContentPage
    {
        public MyYangon()
        {
            InitializeComponent();         
        }
             

        void OnTapEvent(System.Object sender, System.EventArgs e)
        {
            // Connectivity is read fresh on each tap, so no list page is opened while offline.
            if (CrossConnectivity.Current.IsConnected)
            {
                MyYangonListPage page = new MyYangonListPage("events");
                // PushAsync is not awaited, so the handler returns before the navigation finishes.
                Navigation.PushAsync(page);
            }
            else
            {
                DisplayAlert("Information", "Network is unavailable.\n Please check your internet connection.", "OK");

            }
        }

        void OnTapPromo(System.Object sender, System.EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                MyYangonListPage page = new MyYangonListPage("promotions");
                Navigation.PushAsync(page);
            }
            else
            {
                DisplayAlert("Information", "Network is unavailable.\n Please check your internet connection.", "OK");

            }
        }

        void OnTapMovies(System.Object sender, System.EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                MyYangonListPage page = new MyYangonListPage("movies");
                Navigation.PushAsync(page);
            }
            else
            {
                DisplayAlert("Information", "Network is unavailable.\n Please check your internet connection.", "OK");

            }
        }
    }
}
