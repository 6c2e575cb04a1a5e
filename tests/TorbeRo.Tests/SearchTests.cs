/*
 * Drives Home's search through its controls on a test phone and checks what SearchPage lists. Each
 * test starts the app, then gets its picks in one of two ways: by tapping Home's labels and
 * selecting rows on the list pages, or by setting DivisionPopupModel.selectedDivisionID before
 * StartApp. It then sends the search button's click. Pick and SearchAndPick follow the same steps:
 * tap a label, wait for the list page, select a row, then wait until that page is no longer shown.
 */
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using TorbeRo.Host;
using TorbeRo.Model;
using TorbeRo.View;
using Xamarin.Forms;
using Xunit;

namespace TorbeRo.Tests
{
    // Home's search, with the state, township and category picked on their lists.
    public class SearchTests : PhoneTest
    {
        /// <summary>
        /// The row's BindingContext is the data object it shows, and setting a list's SelectedItem
        /// to it selects that row.
        /// </summary>
        static object Row(ListView list, int row) => list.TemplatedItems[row].BindingContext;

        /// <summary>
        /// Returns Home so the caller can read the label that the pick fills in.
        /// </summary>
        async Task<MyHome> Pick<T>(string label, string list, int count, int row) where T : Page
        {
            var home = Shown<MyHome>();
            Tap(home, label);
            var rows = await Rows(await WaitFor<T>(), list, count);
            rows.SelectedItem = Row(rows, row);
            // Waiting for the list page to close lets the next step act on Home with the pick
            // already applied.
            await Until(() => Shown<T>() == null);
            return home;
        }

        // Opens the list, types the text into its search box and picks the one row left.
        async Task SearchAndPick<T>(string label, string list, int count, string text) where T : Page
        {
            Tap(Shown<MyHome>(), label);
            var page = await WaitFor<T>();
            await Rows(page, list, count);
            page.FindByName<SearchBar>("searchBar").Text = text;
            var found = await Rows(page, list, 1);
            found.SelectedItem = Row(found, 0);
            await Until(() => Shown<T>() == null);
        }

        [Fact]
        public Task Search_lists_the_services_rows_for_the_picks_and_the_name() => OnPhone(async () =>
        {
            await StartApp();
            // Row 1 of the four states is the one asserted below, Yangon Region.
            var home = await Pick<DivisionList>("divEntry", "divisionList", 4, 1);
            Assert.Equal("Yangon Region", home.FindByName<Label>("divEntry").Text);
            // Only Yangon Region's: not Mandalay Region's Pyigyitagon nor Shan State's Taunggyi.
            await SearchAndPick<TownshipsList>("tspEntry", "townshipList", 5, "ta");
            Assert.Equal("Botahtaung", home.FindByName<Label>("tspEntry").Text);
            // "hot" narrows the seven categories down to Hotels alone.
            await SearchAndPick<CategoriesList>("catEntry", "categoryList", 7, "hot");
            Assert.Equal("Hotels", home.FindByName<Label>("catEntry").Text);

            home.FindByName<SearchBar>("searchBar").Text = "hotel";
            home.FindByName<Button>("btnSearch").SendClicked();

            var search = await WaitFor<SearchPage>();
            var rows = await Rows(search, "businessList", 2);
            Assert.Equal("Hotels", search.Title);
            // Assert.Equal compares the sequences in order, so the result order is checked as well
            // as the names.
            Assert.Equal(new[] { "Sanchaung Garden Hotel", "Botahtaung Jetty Hotel" },
                Enumerable.Range(0, 2).Select(i => ((BusinessApiDTO)Row(rows, i)).Name));
            Assert.False(search.FindByName<Label>("lblMsg").IsVisible);
        });

        [Fact]
        public Task Search_brings_the_next_twenty_when_the_last_row_appears() => OnPhone(async () =>
        {
            // The state is preset here, before the app starts, so the test skips the state list.
            DivisionPopupModel.selectedDivisionID = "D01";
            await StartApp();
            Shown<MyHome>().FindByName<Button>("btnSearch").SendClicked();

            var search = await WaitFor<SearchPage>();
            var rows = await Rows(search, "businessList", 20);
            // Raising CellAppearing on the twentieth row (index 19) is what makes the list grow
            // from 20 rows to 28.
            rows.SendCellAppearing(rows.TemplatedItems[19]);
            await Rows(search, "businessList", 28);
        });

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public Task Search_without_a_state_asks_for_one_and_OK_opens_the_states(bool ok) => OnPhone(async () =>
        {
            // Decides whether the alert is answered with OK or dismissed.
            Phone.AcceptAlerts = ok;
            await StartApp();
            Shown<MyHome>().FindByName<Button>("btnSearch").SendClicked();

            await Until(() => Alerts().Contains("Choose State !"));
            if (ok)
                await WaitFor<DivisionList>();
            // In neither case is a search page opened.
            Assert.Null(Shown<SearchPage>());
            Assert.Equal(ok, Shown<DivisionList>() != null);
        });

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public Task Search_that_finds_nothing_says_so(bool connected) => OnPhone(async () =>
        {
            DivisionPopupModel.selectedDivisionID = "D03";
            await StartApp();
            // Set after StartApp; both the online and offline runs expect lblMsg to be shown and
            // the list to be empty.
            CrossConnectivity.Current.IsConnected = connected;
            var home = Shown<MyHome>();
            home.FindByName<SearchBar>("searchBar").Text = "guest house";
            home.FindByName<Button>("btnSearch").SendClicked();

            var search = await WaitFor<SearchPage>();
            await Until(() => search.FindByName<Label>("lblMsg").IsVisible);
            Assert.Empty(search.FindByName<ListView>("businessList").TemplatedItems);
        });
    }
}
