/*
 * Loads the local categories once, filters them in memory as the search text changes, and on a
 * pick stores the chosen ID and name in CategoryPopupModel before popping back, so the page below
 * can read them.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorbeRo.Model;
using TorbeRo.Repositories;

namespace TorbeRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoriesList : ContentPage
    {
        CategoryRepository catRepository = new CategoryRepository();
        List<Categories> allCategories = new List<Categories>();

        public CategoriesList()
        {
            InitializeComponent();
            // This is async void: the constructor returns before the categories arrive, and text
            // typed earlier filters an empty list.
            BindCategoryList();
        }

        protected override void OnAppearing()
        {
            searchBar.Focus();
        }

        /// <summary>
        /// The local categories, with the all-categories entry (ID "0", as on Home) first.
        /// </summary>
        private async void BindCategoryList()
        {
            // On a failed read the repository gives an empty list, so only the all entry shows.
            allCategories = (await catRepository.GetAllCategoryAsync()).ToList();
            categoryList.ItemsSource = WithAllEntry(allCategories);
        }

        private List<Categories> WithAllEntry(IEnumerable<Categories> categories)
        {
            var list = categories.ToList();
            list.Insert(0, new Categories { Category_ID = "0", Name = "လုပ်ငန်း အမျိုးအစား အားလုံး", Name_Myanmar = "", Name_Myanmar3 = "" });
            return list;
        }

        private void searchCategory_TextChanged(object sender, TextChangedEventArgs e)
        {
            var text = e.NewTextValue ?? "";
            // English names match ignoring case through ToUpper ("ho" finds "Hotels"); Myanmar
            // names need an exact substring.
            var found = allCategories.Where(c => c.Name.ToUpper().Contains(text.ToUpper()) || (c.Name_Myanmar ?? "").Contains(text));
            // As on the other lists, empty text or text starting with "al" keeps the all entry.
            categoryList.ItemsSource = text.StartsWith("al") || text.Length == 0 ? WithAllEntry(found) : found.ToList();
        }

        private void categoryList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Written before PopAsync, so the values are in place when the previous page comes
                // back.
                CategoryPopupModel.selectedCategoryID = ((Categories)e.SelectedItem).Category_ID;
                CategoryPopupModel.selectedCategoryName = ((Categories)e.SelectedItem).Name;
                Navigation.PopAsync();
            }
        }
    }
}
