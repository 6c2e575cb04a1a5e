/*
 * Checks the start screen and the side menu. The app's MainPage is a NavigationPage holding a
 * RootPage, whose detail NavigationPage shows Home. Picking a menu row opens that row's page.
 */
using System.Linq;
using System.Threading.Tasks;
using TorbeRo.Host;
using TorbeRo.View;
using Xamarin.Forms;
using Xunit;

namespace TorbeRo.Tests
{
    // The start and the menu.
    public class StartTests : PhoneTest
    {
        [Fact]
        public Task App_shows_the_menu_and_Home_in_a_NavigationPage() => OnPhone(async () =>
        {
            await StartApp();

            var root = (RootPage)((NavigationPage)App.MainPage).CurrentPage;
            Assert.IsType<MyHome>(((NavigationPage)root.Detail).CurrentPage);
            var texts = Screen.Texts(root).ToList();
            // Only texts that start with "- " are menu entries, and they are compared in order.
            Assert.Equal(new[] { "- My Yangon", "- Emergency", "- Contact Us" }, texts.Where(t => t.StartsWith("- ")));
            Assert.Contains("[Add your business listing in here!]", texts);
        });

        [Fact]
        public Task Picking_a_menu_entry_opens_its_page_and_closes_the_menu() => OnPhone(async () =>
        {
            await StartApp();
            var root = Shown<RootPage>();
            root.IsPresented = true;

            var menu = root.FindByName<RootPageMaster>("MasterPage").ListView;
            // Row 1 is Emergency, as the wait on the next step expects.
            menu.SelectedItem = menu.TemplatedItems[1].BindingContext;

            await WaitFor<Emergency>();
            // Once the page opens, the menu is closed and its selection is cleared.
            Assert.False(root.IsPresented);
            Assert.Null(menu.SelectedItem);
        });
    }
}
