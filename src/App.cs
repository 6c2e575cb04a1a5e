using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace TorbeRo
{
    /// <summary>
    /// The start: RootPage (menu and Home) inside a NavigationPage, which the menu pushes its
    /// pages on.
    /// </summary>
    public class App : Application
    {
        public App()
        {
            MainPage = new NavigationPage(new RootPage());
        }
    }
}
