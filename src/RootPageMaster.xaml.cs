/*
 * Fills the menu's ListView with entries, each pairing a title with the page type to open for it.
 */
using TorbeRo.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorbeRo
{
    /// <summary>
    /// The menu of RootPage: the pages that Home does not open.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RootPageMaster : ContentPage
    {
        public RootPageMaster()
        {
            InitializeComponent();

            // Three entries, shown in array order; each TargetType is a page class from
            // TorbeRo.View.
            ListView.ItemsSource = new[]
            {
                new RootPageMenuItem { Title = "My Yangon", TargetType = typeof(MyYangon) },
                new RootPageMenuItem { Title = "Emergency", TargetType = typeof(Emergency) },
                new RootPageMenuItem { Title = "Contact Us", TargetType = typeof(ContactUs) },
            };
        }
    }
}
