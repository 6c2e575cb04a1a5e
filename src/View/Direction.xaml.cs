/*
 * Page displaying a given map with a business logo and name.
 */
using TorbeRo.Repositories;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace TorbeRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Direction : ContentPage
    {
        public Direction(Map map,string logo,string businessName)
        {
            // Creates the named XAML elements, so it must run before they are used.
            InitializeComponent();
            // Map
            slMap.Children.Add(map);
            mapLogo.Source = logo;
            lblName.Text = businessName;
        }
    }
}
