/*
 * Builds a master-detail shell whose detail starts as MyHome inside a NavigationPage. Choosing a
 * menu entry creates a page from that entry's TargetType and pushes it.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorbeRo
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class RootPage : MasterDetailPage
	{
		public RootPage ()
		{
			InitializeComponent ();

            MasterPage.ListView.ItemSelected += ListView_ItemSelected;

            Title = "မြန်မာပြည် စီးပွားရေး လမ်းညွှန်";
            var page = new NavigationPage(new MyHome());
            Detail = page;
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as RootPageMenuItem;
            // Clearing the selection below raises ItemSelected again with a null item, which this
            // check ignores.
            if (item == null)
            {
                return;
            }

            if (item != null)
            {
                Navigation.PushAsync((Page)Activator.CreateInstance(item.TargetType));
                MasterPage.ListView.SelectedItem = null;
                IsPresented = false;
            }
        }
    }
}
