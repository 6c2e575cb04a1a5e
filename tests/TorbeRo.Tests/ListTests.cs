/*
 * Checks the list a Home tile opens, and the SearchPage list reached through Home's search.
 * Covered are the first page of 20, loading more when the last cell appears, searching by name,
 * and clearing the search. Other tests check how a search pressed while a page is still being
 * fetched keeps only its own rows. Row buttons are found by their picture and must open call, web,
 * email and Facebook links, or the Direction page with its map.
 */
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using TorbeRo.Host;
using TorbeRo.Model;
using TorbeRo.View;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xunit;

namespace TorbeRo.Tests
{
    // The Home tiles' lists, and the row buttons on both lists.
    public class ListTests : PhoneTest
    {
        /// <summary>
        /// Reads the row's bound BusinessApiDTO, so the row must already exist in TemplatedItems.
        /// </summary>
        static string Name(ListView list, int row) => ((BusinessApiDTO)list.TemplatedItems[row].BindingContext).Name;

        /// <summary>
        /// Sets the text, then raises the search-button press through ISearchBarController, the
        /// path a user's submit takes.
        /// </summary>
        static void SearchFor(Page page, string name)
        {
            var searchBar = page.FindByName<SearchBar>("searchBar");
            searchBar.Text = name;
            ((ISearchBarController)searchBar).OnSearchButtonPressed();
        }

        async Task<BusinessListPage> OpenTile(string tile)
        {
            await StartApp();
            Tap(Shown<MyHome>(), tile);
            return await WaitFor<BusinessListPage>();
        }

        [Fact]
        public Task A_tile_lists_its_category_with_name_search_clearing_and_paging() => OnPhone(async () =>
        {
            var page = await OpenTile("Hotels");
            Assert.Equal("ဟိုတယ်များ", page.Title);
            var list = await Rows(page, "businessList", 20);
            Assert.Equal("Golden Lotus Hotel", Name(list, 0));
            // Each row also renders a one-line summary: name, address, township and region joined
            // with Myanmar punctuation, then the phones with dashes.
            Assert.Contains("- Golden Lotus Hotel | No. 12, Pyay Road | Kamayut၊ Yangon Region။ | 01-512345, 09-420012345", Screen.Texts(page));

            // Making the 20th cell appear requests the next page, which adds two rows.
            list.SendCellAppearing(list.TemplatedItems[19]);
            await Rows(page, "businessList", 22);

            SearchFor(page, "lodge");
            await Rows(page, "businessList", 3);
            Assert.Equal(new[] { "Pyay Road Lodge", "Inya Lake Lodge", "Thamada Lodge" }, Enumerable.Range(0, 3).Select(i => Name(list, i)));

            // Clearing the text, without pressing search, brings back the unfiltered first page of
            // 20.
            page.FindByName<SearchBar>("searchBar").Text = "";
            await Rows(page, "businessList", 20);
        });

        /// <summary>
        /// The text is searched as one phrase: "&amp;" stays part of it, and a typographic
        /// apostrophe (’) finds a name spelt with a straight one.
        /// </summary>
        [Theory]
        [InlineData("& Tours", "Sky Wings Travel & Tours")]
        [InlineData("nilar’s", "Nilar's Air Ticketing")]
        public Task A_name_with_an_ampersand_or_an_apostrophe_is_searched_whole(string search, string found) => OnPhone(async () =>
        {
            var page = await OpenTile("AirTicket");
            var list = await Rows(page, "businessList", 2);

            SearchFor(page, search);
            await Until(() => list.TemplatedItems.Count == 1 && Name(list, 0) == found);
        });

        /// <summary>
        /// The search is pressed while the first page may still be loading. The extra 500 ms shows
        /// that a late first page does not add its 20 rows to the 3 found.
        /// </summary>
        [Fact]
        public Task A_search_pressed_before_the_first_page_came_lists_only_its_own_rows() => OnPhone(async () =>
        {
            var page = await OpenTile("Hotels");
            SearchFor(page, "lodge");

            var list = await Rows(page, "businessList", 3);
            await Task.Delay(500);
            Assert.Equal(3, list.TemplatedItems.Count);
        });

        /// <summary>
        /// Here the next page has been requested and not yet arrived. The 3-second wait gives that
        /// request time to land, so any stray rows would show.
        /// </summary>
        [Fact]
        public Task A_search_pressed_while_the_next_page_waits_lists_only_its_own_rows() => OnPhone(async () =>
        {
            var page = await OpenTile("Hotels");
            var list = await Rows(page, "businessList", 20);
            list.SendCellAppearing(list.TemplatedItems[19]);
            SearchFor(page, "lodge");

            await Rows(page, "businessList", 3);
            await Task.Delay(3000);
            Assert.Equal(3, list.TemplatedItems.Count);
        });

        /// <summary>
        /// Offline, the tile still opens the list page, which shows lblMessage, an Information
        /// alert and no rows.
        /// </summary>
        [Fact]
        public Task Offline_a_tile_shows_the_message_and_the_alert() => OnPhone(async () =>
        {
            await StartApp();
            CrossConnectivity.Current.IsConnected = false;
            Tap(Shown<MyHome>(), "OfficeRentals");

            var page = await WaitFor<BusinessListPage>();
            await Until(() => Alerts().Contains("Information"));
            Assert.True(page.FindByName<Label>("lblMessage").IsVisible);
            Assert.Empty(page.FindByName<ListView>("businessList").TemplatedItems);
        });

        /// <summary>
        /// When false, the Hotels list is narrowed to the one lotus row. When true, Home's search
        /// is used and SearchPage's list checked. Both must give the same button behaviour.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public Task Row_buttons_call_open_the_links_and_the_map(bool fromSearch) => OnPhone(async () =>
        {
            ListView list;
            if (fromSearch)
            {
                // Set before StartApp. The base constructor clears it again for every other test.
                DivisionPopupModel.selectedDivisionID = "D01";
                await StartApp();
                Shown<MyHome>().FindByName<SearchBar>("searchBar").Text = "lotus";
                Shown<MyHome>().FindByName<Button>("btnSearch").SendClicked();
                list = await Rows(await WaitFor<SearchPage>(), "businessList", 1);
            }
            else
            {
                var page = await OpenTile("Hotels");
                await Rows(page, "businessList", 20);
                SearchFor(page, "lotus");
                list = await Rows(page, "businessList", 1);
            }

            foreach (var picture in new[] { "CallNow.jpg", "Web.png", "Emails.png", "Facebook.png" })
                Screen.Tap(RowButton(list, 0, picture));
            // The call button opens a tel: URI rather than adding to Dialled, unlike the details
            // page's phone labels.
            Assert.Equal(new[] { "tel:01512345", "http://www.goldenlotus.example/", "mailto:info@goldenlotus.example?subject=&body=", "http://www.facebook.com/goldenlotus.example" },
                Phone.Opened.Select(u => u.ToString()));

            Screen.Tap(RowButton(list, 0, "direction.png"));
            var direction = await WaitFor<Direction>();
            var map = (Map)direction.FindByName<StackLayout>("slMap").Children.Single();
            // Pins are compared in order by latitude.
            Assert.Equal(new[] { 16.8231, 16.8302 }, map.Pins.Select(p => p.Position.Latitude));
            Assert.Equal("Golden Lotus Hotel", direction.FindByName<Label>("lblName").Text);
        });
    }
}
