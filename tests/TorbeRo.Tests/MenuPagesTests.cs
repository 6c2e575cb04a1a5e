/*
 * Opens pages through RootPage's side menu, whose entries 0, 1 and 2 are My Yangon, Emergency and
 * Contact Us. My Yangon's three tiles must list their feed's item, show lblMsg when the feed is
 * unreachable, and raise an alert instead of opening when offline. Emergency asks before dialling
 * slPS, slFS and slAmb, dials slEUN without asking, and dials nothing on No or a denied
 * permission. Contact Us dials its phone labels and opens its website.
 */
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using TorbeRo.Host;
using TorbeRo.Model;
using TorbeRo.View;
using Xamarin.Forms;
using Xunit;

namespace TorbeRo.Tests
{
    // My Yangon, Emergency and Contact Us, opened from the menu.
    public class MenuPagesTests : PhoneTest
    {
        /// <summary>
        /// entry is the zero-based row in the menu's ListView. Setting SelectedItem navigates as a
        /// tap would.
        /// </summary>
        async Task<T> OpenFromMenu<T>(int entry) where T : Page
        {
            await StartApp();
            var menu = Shown<RootPage>().FindByName<RootPageMaster>("MasterPage").ListView;
            menu.SelectedItem = menu.TemplatedItems[entry].BindingContext;
            return await WaitFor<T>();
        }

        [Theory]
        [InlineData("imgEvent", "Events", "Yangon Food Festival")]
        [InlineData("imgPromo", "Promotions", "Year-end Sale")]
        [InlineData("imgMovies", "Movies", "The Golden Harp")]
        public Task My_Yangon_lists_todays_items_of_each_feed(string tile, string title, string item) => OnPhone(async () =>
        {
            var myYangon = await OpenFromMenu<MyYangon>(0);
            Tap(myYangon, tile);

            var page = await WaitFor<MyYangonListPage>();
            Assert.Equal(title, page.Title);
            // All three feeds share the eventList name, and each is expected to hold exactly one
            // row.
            var list = await Rows(page, "eventList", 1);
            Assert.Equal(item, ((MyYangonEvent)list.TemplatedItems[0].BindingContext).Title);
        });

        [Fact]
        public Task My_Yangon_with_its_feed_unreachable_shows_no_items() => OnPhone(async () =>
        {
            var myYangon = await OpenFromMenu<MyYangon>(0);
            // Made unreachable only after My Yangon opened, so only the feed request fails and the
            // list page still opens.
            ServicesUnreachable();
            Tap(myYangon, "imgEvent");

            var page = await WaitFor<MyYangonListPage>();
            await Until(() => page.FindByName<Label>("lblMsg").IsVisible);
        });

        [Fact]
        public Task My_Yangon_offline_alerts_and_opens_nothing() => OnPhone(async () =>
        {
            var myYangon = await OpenFromMenu<MyYangon>(0);
            // Offline, the tile raises an Information alert and stays on My Yangon, unlike the
            // unreachable case, where the list page opens.
            CrossConnectivity.Current.IsConnected = false;
            Tap(myYangon, "imgEvent");

            await Until(() => Alerts().Contains("Information"));
            Assert.Same(myYangon, Shown<MyYangon>());
            Assert.Null(Shown<MyYangonListPage>());
        });

        [Fact]
        public Task Emergency_asks_before_dialling_the_services_and_dials_the_help_line_at_once() => OnPhone(async () =>
        {
            var emergency = await OpenFromMenu<Emergency>(1);
            // AcceptAlerts answers yes to each question. Three confirmed rows plus slEUN give four
            // dialled numbers but only three alerts.
            Phone.AcceptAlerts = true;
            foreach (var row in new[] { "slPS", "slFS", "slAmb", "slEUN" })
                Tap(emergency, row);

            await Until(() => Phone.Dialled.Count == 4);
            Assert.Equal(new[] { "199", "191", "192", "015550100" }, Phone.Dialled);
            Assert.Equal(new[] { "Question?", "Question?", "Question?" }, Alerts());
        });

        [Fact]
        public Task Emergency_dials_nothing_on_No_or_a_refused_permission() => OnPhone(async () =>
        {
            var emergency = await OpenFromMenu<Emergency>(1);
            // AcceptAlerts is false from the base constructor, so this question is answered No and
            // nothing is dialled.
            Tap(emergency, "slPS");
            await Until(() => Alerts().Length == 1);

            // With Denied as the answer, slFS and slEUN each show only Permission Denied, with no
            // question before it. So the permission is requested before any question is asked.
            CrossPermissions.Current.Reset();
            CrossPermissions.Current.RequestAnswer = PermissionStatus.Denied;
            Tap(emergency, "slFS");
            Tap(emergency, "slEUN");

            await Until(() => Alerts().Length == 3);
            Assert.Equal(new[] { "Question?", "Permission Denied", "Permission Denied" }, Alerts());
            Assert.Empty(Phone.Dialled);
        });

        [Fact]
        public Task Contact_Us_dials_a_phone_label_and_opens_the_website() => OnPhone(async () =>
        {
            var contactUs = await OpenFromMenu<ContactUs>(2);
            Tap(contactUs, "lblPhoneY");
            Tap(contactUs, "lblPhoneM");
            Tap(contactUs, "lblWS");

            // Two labels dial and the website label opens one link. Dialled keeps the order of the
            // taps.
            await Until(() => Phone.Dialled.Count == 2);
            Assert.Equal(new[] { "09400000001", "020000002" }, Phone.Dialled);
            Assert.Equal("http://www.listings.example/en/", Phone.Opened.Single().ToString());
        });
    }
}
