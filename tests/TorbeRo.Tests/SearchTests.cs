using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using TorbeRo.Model;
using TorbeRo.View;
using Xamarin.Forms;
using Xunit;

namespace TorbeRo.Tests
{
    // Job 3: Home's search, with the state, township and category picked on their lists.
    public class SearchTests : PhoneTest
    {
        static object Row(ListView list, int row) => list.TemplatedItems[row].BindingContext;

        async Task<MyHome> Pick<T>(string label, string list, int count, int row) where T : Page
        {
            var home = Shown<MyHome>();
            Tap(home, label);
            var rows = await Rows(await WaitFor<T>(), list, count);
            rows.SelectedItem = Row(rows, row);
            await Until(() => Shown<T>() == null);
            return home;
        }

        [Fact]
        public Task Search_lists_the_services_rows_for_the_picks_and_the_name() => OnPhone(async () =>
        {
            await StartApp();
            var home = await Pick<DivisionList>("divEntry", "divisionList", 4, 1);
            Assert.Equal("Yangon Region", home.FindByName<Label>("divEntry").Text);
            await Pick<TownshipsList>("tspEntry", "townshipList", 5, 1);
            Assert.Equal("Kamayut", home.FindByName<Label>("tspEntry").Text);

            Tap(home, "catEntry");
            var categories = await WaitFor<CategoriesList>();
            await Rows(categories, "categoryList", 7);
            categories.FindByName<SearchBar>("searchBar").Text = "hot";
            var hotels = await Rows(categories, "categoryList", 1);
            hotels.SelectedItem = Row(hotels, 0);
            await Until(() => Shown<CategoriesList>() == null);
            Assert.Equal("Hotels", home.FindByName<Label>("catEntry").Text);

            home.FindByName<SearchBar>("searchBar").Text = "guest house";
            home.FindByName<Button>("btnSearch").SendClicked();

            var search = await WaitFor<SearchPage>();
            var rows = await Rows(search, "businessList", 2);
            Assert.Equal("Hotels", search.Title);
            Assert.Equal(new[] { "Kandawgyi Guest House", "Pearl Garden Guest House" },
                Enumerable.Range(0, 2).Select(i => ((BusinessApiDTO)Row(rows, i)).Name));
            Assert.False(search.FindByName<Label>("lblMsg").IsVisible);
        });

        [Fact]
        public Task Search_brings_the_next_twenty_when_the_last_row_appears() => OnPhone(async () =>
        {
            DivisionPopupModel.selectedDivisionID = "D01";
            await StartApp();
            Shown<MyHome>().FindByName<Button>("btnSearch").SendClicked();

            var search = await WaitFor<SearchPage>();
            var rows = await Rows(search, "businessList", 20);
            rows.SendCellAppearing(rows.TemplatedItems[19]);
            await Rows(search, "businessList", 28);
        });

        [Fact]
        public Task Search_without_a_state_asks_for_one_and_opens_nothing() => OnPhone(async () =>
        {
            await StartApp();
            Shown<MyHome>().FindByName<Button>("btnSearch").SendClicked();

            await Until(() => Alerts().Contains("Choose State !"));
            Assert.Null(Shown<SearchPage>());
        });

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public Task Search_that_finds_nothing_says_so(bool connected) => OnPhone(async () =>
        {
            DivisionPopupModel.selectedDivisionID = "D03";
            await StartApp();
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
