/*
 * Opens a business's details page the way a user does: StartApp, tap a Home tile, wait for the
 * list to fill, then select a row by name. The tests then check what each tab shows and what
 * tapping its phones, links, video and photos records on Phone. One test shows that tabs with no
 * data are dropped. Another shows that going offline between the list and the selection leaves a
 * message and no map or photos.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using TorbeRo.Helper;
using TorbeRo.Host;
using TorbeRo.View;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace TorbeRo.Tests
{
    // A business's details, from a row picked on a tile's list.
    public class DetailsTests : PhoneTest
    {
        /// <summary>
        /// rowCount must equal the list's final count, since Rows waits for an exact match. Setting
        /// SelectedItem is what navigates to the details page.
        /// </summary>
        async Task<BussinessDetailsPage> OpenDetails(string tile, int rowCount, string name)
        {
            await StartApp();
            Tap(Shown<MyHome>(), tile);
            var list = await Rows(await WaitFor<BusinessListPage>(), "businessList", rowCount);
            // Matches by Name on the bound DTOs. First throws if no row has that name.
            list.SelectedItem = list.TemplatedItems.Select(c => c.BindingContext).First(b => ((Model.BusinessApiDTO)b).Name == name);
            return await WaitFor<BussinessDetailsPage>();
        }

        static TabbedPage Tabs(BussinessDetailsPage page) => page.FindByName<TabbedPage>("bussinessDetails");

        [Fact]
        public Task Details_fill_every_tab_from_the_row() => OnPhone(async () =>
        {
            var page = await OpenDetails("Hotels", 20, "Golden Lotus Hotel");
            // The title is the category's name in Myanmar script, not the tile's label.
            Assert.Equal("ဟိုတယ်များ", page.Title);
            Assert.Equal(new[] { "Profile", "About Us", "Visit Us", "Gallery" }, Tabs(page).Children.Select(t => t.Title));

            var profile = page.FindByName<ContentPage>("tabProfile");
            var texts = Screen.Texts(profile).ToList();
            Assert.Contains("Golden Lotus Hotel", texts);
            Assert.Contains("• Restaurants", texts);
            // Two numbers become two labels, and the second keeps its leading space. Tapping it
            // dials the number without the space.
            Assert.Equal(new[] { "01512345", " 09420012345" }, page.FindByName<StackLayout>("slPhones").Children.OfType<Label>().Select(l => l.Text));
            Screen.Tap(Screen.Label(profile, " 09420012345"));
            await Until(() => Phone.Dialled.Count == 1);
            Assert.Equal("09420012345", Phone.Dialled[0]);
            foreach (var link in new[] { "info@goldenlotus.example", "www.goldenlotus.example", "www.facebook.com/goldenlotus.example" })
                Screen.Tap(Screen.Label(profile, link));
            Assert.Equal(new[] { "mailto:info@goldenlotus.example?subject=&body=", "http://www.goldenlotus.example/", "http://www.facebook.com/goldenlotus.example" },
                Phone.Opened.Select(u => u.ToString()));

            var html = ((HtmlWebViewSource)page.FindByName<WebView>("wvProduct").Source).Html;
            // The profile text is HTML-encoded into the web view, so & appears as &amp;.
            Assert.Contains("<h3>Bussiness Profile</h3><p class=\"mmzg\">A family hotel in Kamayut since 1995, &amp; ten minutes from the university.</p>", html);
            Assert.Contains("<p class=\"mmzg\">Conference hall</p>", html);

            var map = (Map)page.FindByName<StackLayout>("slMap").Children.Single();
            Assert.Equal(2, map.Pins.Count);
            var hours = page.FindByName<StackLayout>("slOpeningHour").Children.OfType<Picker>().Single();
            Assert.Equal(7, hours.Items.Count);
            // The hours picker holds seven days and starts on today's, matched by DayOfWeek's
            // English name plus a space.
            Assert.StartsWith(DateTime.Now.DayOfWeek + " ", (string)hours.SelectedItem);

            Screen.Tap((Image)page.FindByName<StackLayout>("slYouTube").Children.Single());
            // Three links were opened above, so the video is the fourth Opened entry.
            await Until(() => Phone.Opened.Count == 4);
            Assert.Equal("https://www.youtube.com/watch?v=Lotus101Tour", Phone.Opened[3].ToString());
            var photos = page.FindByName<StackLayout>("slPhoto").Children.Cast<PinchToZoomContainer>().ToList();
            Assert.Equal(3, photos.Count);
            Screen.Tap(photos[1].Content);
            var photo = await WaitFor<ImageFSView>();
            // Tapping the second of three photos opens the full-screen view, titled with its
            // 1-based position over the count.
            Assert.Equal("2 / 3", photo.Title);
        });

        [Fact]
        public Task A_tab_without_data_is_removed() => OnPhone(async () =>
        {
            // The AirTicket list has two rows, and this business has data for no tab but Profile.
            var page = await OpenDetails("AirTicket", 2, "Nilar's Air Ticketing");
            Assert.Equal(new[] { "Profile" }, Tabs(page).Children.Select(t => t.Title));
        });

        [Fact]
        public Task Offline_the_details_say_so_and_show_no_map() => OnPhone(async () =>
        {
            await StartApp();
            Tap(Shown<MyHome>(), "Hotels");
            var list = await Rows(await WaitFor<BusinessListPage>(), "businessList", 20);
            // Connectivity goes off only after the list has loaded, so only the details page sees
            // the phone offline.
            CrossConnectivity.Current.IsConnected = false;
            list.SelectedItem = list.TemplatedItems[0].BindingContext;

            var page = await WaitFor<BussinessDetailsPage>();
            Assert.Equal("No Internet Connection Available!", page.FindByName<Label>("lblMsg").Text);
            Assert.Empty(page.FindByName<StackLayout>("slMap").Children);
            Assert.Empty(page.FindByName<StackLayout>("slPhoto").Children);
        });
    }
}
