/*
 * Lets the user pick a division from a list fetched through DivisionRepository, reloaded filtered
 * on each search-text change. Selecting an item writes its id and name to static
 * DivisionPopupModel fields, then pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorbeRo.Model;
using TorbeRo.Repositories;

namespace TorbeRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DivisionList: ContentPage
    {
        public DivisionList ()
		{

            InitializeComponent ();
            // Not awaited, so the constructor returns before the list is bound.
            BindDivisionList();
		}

        DivisionRepository divRepository = new DivisionRepository();

        protected override void OnAppearing()
        {
            // Runs every time the page is shown, putting focus on the search bar.
            searchBar.Focus();
        }

        private async void BindDivisionList()
        {
            var divisions = await divRepository.GetAllDivisionsAsyncApi("");
            List<MDivisions> divisionList = divisions.ToList();
            // Fixed first entry; picking it yields an empty division_id.
            divisionList.Insert(0, new MDivisions { division_id = "", Division = "ပြည်နယ်နှင့်တိုင်းဒေသကြီး အားလုံး", DivisionMM = "", DivisionMMZ = "" });
            this.divisionList.ItemsSource = divisionList;
        }
        private async void searchDivision_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke starts its own fetch; a reply for text that has changed since is
            // dropped, so the list matches the current text.
            var allDivisionList = await divRepository.GetAllDivisionsAsyncApi(e.NewTextValue);
            if (e.NewTextValue != searchBar.Text)
            {
                return;
            }
            // Sorted before the insert below, so the fixed entry stays first.
            var allDivisionListForBinding = allDivisionList.OrderBy(t => t.Division).ToList();
            // Case-sensitive: "al" or "alp" keep the fixed entry, "Al" or "b" do not.
            if (e.NewTextValue.StartsWith("al") || e.NewTextValue.Length == 0)
            {
                allDivisionListForBinding.Insert(0, new MDivisions { division_id = "", Division = "ပြည်နယ်နှင့်တိုင်းဒေသကြီး အားလုံး", DivisionMM = "", DivisionMMZ = "" });
            }
            divisionList.ItemsSource = allDivisionListForBinding;
        }
        private void divisionList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Cleared selections arrive as null and are ignored.
            if (e.SelectedItem != null)
            {
                DivisionPopupModel.selectedDivisionID= ((MDivisions)e.SelectedItem).division_id;
                DivisionPopupModel.selectedDivisionName= ((MDivisions)e.SelectedItem).Division;
                Navigation.PopAsync();
            }
        }
    }
}
