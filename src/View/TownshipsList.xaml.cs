/*
 * Shows a searchable list of townships for one division and records the one the user picks. The
 * constructor loads the division's townships through the repository. Each search text change
 * queries again with that text and the same division ID, sorts by Name_Myanmar and replaces the
 * list. Both paths may put an entry with Township_ID "0" first. Picking a row writes its ID and
 * Name into static fields of TownshipPopupModel and pops this page.
 */
using TorbeRo.Model;
using TorbeRo.Repositories;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorbeRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TownshipsList : ContentPage
    {
        TownshipRepository tspRepository = new TownshipRepository();
        string divisionID;
        public TownshipsList(string div_Id)
        {
            InitializeComponent();
            divisionID = div_Id;
            BindTownshipList(div_Id);
        }

        protected override void OnAppearing()
        {
            searchBar.Focus();
        }

        private async void BindTownshipList(string divID)
        {
            // An empty search text is passed, so the request is filtered only by division; unlike
            // search results, this list is not sorted.
            var townships = (await tspRepository.GetAllTownshipsAsyncApi("", divID)).ToList();

            townships.Insert(0, new Township
            {
                Township_ID = "0",
                Name = "မြို့နယ် အားလုံး",
                Name_Myanmar = "",
                Name_MyanmarZ = "",
            });

            townshipList.ItemsSource = townships;
        }

        private async void searchTownship_TextChanged(object sender, TextChangedEventArgs e)
        {
           // Search keeps to the region passed to the constructor.
           var townships =
                (from t in (await tspRepository.GetAllTownshipsAsyncApi(e.NewTextValue, divisionID)).ToList()
                 orderby t.Name_Myanmar
                 select t
                 ).ToList();
            // A reply for text that has changed since is stale: the newer text's reply sets the list.
            if (e.NewTextValue != searchBar.Text)
            {
                return;
            }
            // The entry with ID "0" is added only when the search box is empty or its text begins
            // with "al".
            if (e.NewTextValue.StartsWith("al") || e.NewTextValue.Length == 0)
            {
                townships.Insert(0, new Township
                {
                    Township_ID = "0",
                    Name = "မြို့နယ် အားလုံး",
                    Name_Myanmar = "",
                    Name_MyanmarZ = "",
                });
            }

            townshipList.ItemsSource = townships;
        }

        private void townshipList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                TownshipPopupModel.selectedTownshipID = (e.SelectedItem as Township).Township_ID;
                TownshipPopupModel.selectedTownshipName = (e.SelectedItem as Township).Name;
                this.Navigation.PopAsync();
            }
        }
    }
}
