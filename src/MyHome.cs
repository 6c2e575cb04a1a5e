/*
 * Home page of the app: building it starts a version check and an ads sync without waiting for
 * either, and wires taps on the category, township and state entries to push list pages. Each time
 * the page appears, it copies the chosen category, state and township from static fields on the
 * popup model classes into its own fields and entry texts. A search then carries those fields and
 * the search text to SearchPage, but only once a state is chosen. Shortcut handlers open
 * BusinessListPage with a fixed id and title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using TorbeRo.Model;
using TorbeRo.Repositories;
using TorbeRo.Contracts;
using Plugin.Connectivity;
using TorbeRo.View;
using Xamarin.Forms.Xaml;

namespace TorbeRo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyHome : ContentPage
	{
        
        int timeInterval = 3000;
        DateTime lastDateTime = DateTime.Now;
        /// <summary>
        /// Filter state shared by the picker handlers, OnAppearing and the search. "" and null both
        /// mean no filter: the pickers set null for the leading entry, while OnAppearing sets "".
        /// </summary>
        string cat_selected, name_searched, township_selected, division_selected,selected_cat_name;
        BizAdsNewRespository vBizAdsNewRespository = new BizAdsNewRespository();
        CategoryRepository catRepository = new CategoryRepository();
        TownshipRepository townshipRepository = new TownshipRepository();
        DivisionRepository divisionRepository = new DivisionRepository();

		public MyHome ()
		{
			// Must run first, because every later line here uses controls that the XAML creates.
			InitializeComponent ();
            // Async void, so the constructor goes on before the check ends, and the caller cannot
            // catch its exceptions.
            CheckVersion();
            // The ads sync runs beside it, in the same way.
            CheckUpdatedAds();

            // Entries are opened by tap gestures, not by focus, so a tap pushes a list page
            // instead of raising the keyboard.
            catEntry.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    catEntry_Focused();
                }),

            });
            tspEntry.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    tspEntry_Focused();
                }),

            });

            divEntry.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    divEntry_Focused();
                }),


            });
        }

        /// <summary>
        /// A fresh repository instance is used here, not the vBizAdsNewRespository field.
        /// </summary>
        private async void CheckUpdatedAds()
        {
            var adsRepository = new BizAdsNewRespository();
            await adsRepository.UpdateBusinessByAPI();
        }

        private async void CheckVersion()
        {
            // Offline, the free-listing button is hidden and no version check is made.
            if (CrossConnectivity.Current.IsConnected)
            {
                btnFreeListing.IsVisible = true;
                var datareq = await (new VersionRepository()).GetVersion();
                IAppVersionProvider appVersionProvider = DependencyService.Get<IAppVersionProvider>();
                string appUrl = "";

                // Picks the update link for the running platform; any platform other than iOS and
                // Android gets the web link.
                switch (Device.RuntimePlatform)
                {
                    case Device.iOS:
                        appUrl = "https://itunes.apple.com/us/app/listings-app/id0000000000?mt=8";
                        break;
                    case Device.Android:
                        appUrl = "https://play.google.com/store/apps/details?id=com.example.listings";
                        break;
                    default:
                        appUrl = "http://www.listings.example/en/";
                        break;
                }

                // An empty server version skips the prompt. Otherwise the two strings are trimmed
                // and upper-cased, so "1.2.0 " and "1.2.0" match. Any other difference prompts,
                // even if the server version is older.
                if (!string.IsNullOrEmpty(datareq.Version))
                {
                    if (appVersionProvider.AppVersion.ToUpper().Trim() != datareq.Version.ToUpper().Trim())
                    {
                        // Puts the alert on the UI thread, because code after the await may not
                        // run there.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            // The alert is shown through the app's main page, not through this
                            // page.
                            if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("New Version Available !", "Update your current version ?", "Update", "Cancel"))
                            {
                                // On Update, the store link opens and this page is then popped
                                // from the navigation stack.
                                OnBackButtonPressed();
                                Device.OpenUri(new Uri(appUrl));
                                await Navigation.PopAsync();
                            }
                        });
                    }
                }
            }
            else {
                btnFreeListing.IsVisible = false;
            }
        }

        /// <summary>
        /// Fills two pickers, each with an extra entry at index 0 whose ID is "0", and selects it.
        /// The index-changed handlers turn that index into a null filter.
        /// </summary>
        async void BindPicker()
        {
            IEnumerable<Categories> cat_results = await catRepository.GetAllCategoryAsync();
            // Overwritten below; only the list with the leading "all" entry stays bound.
            pickerCat.ItemsSource = cat_results.ToList();

            List<Categories> cats = cat_results.ToList();
            cats.Insert(0, new Categories()
            {
                Category_ID = "0",
                Name = "လုပ်ငန်း အမျိုးအစား အားလုံး",
                Name_Myanmar = "",
                Name_Myanmar3 = ""
            });

            pickerCat.ItemsSource = cats;
            pickerCat.SelectedIndex = 0;

            IEnumerable<Townships> results = await townshipRepository.GetAllTownshipAsync();
            List<Townships> twns = results.ToList();

            twns.Insert(0, new Townships()
            {
                Township_ID = "0",
                Name = "မြို့နယ် အားလုံး",
                Name_Myanmar = "",
                Name_Myanmar3 = ""
            });

            pickerTownship.ItemsSource = twns;
            pickerTownship.SelectedIndex = 0;

        }

        /// <summary>
        /// Sets index -1, which the selection handler ignores, so the previous filter value stays.
        /// </summary>
        void pickerCat_Cancel(object sender, EventArgs e)
        {
            Picker p = (Picker)sender;
            p.SelectedIndex = -1;
        }


        void pickerCat_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            // Index -1 means nothing is selected; the field keeps its last value.
            if (selectedIndex == -1) { }
            else
            {
                var cat = (Categories)picker.SelectedItem;
                // Index 0 is the inserted entry, so the filter is cleared to null, while its name
                // is still kept below.
                if (selectedIndex == 0)
                {
                    cat_selected = null;
                }
                else { cat_selected = cat.Category_ID; }

                selected_cat_name = cat.Name;
            }
        }

        /// <summary>
        /// Runs again each time the page comes back into view, including after a pushed list page
        /// is popped. It overwrites any picker choice with the static model values, and an ID of
        /// exactly "" resets that filter and the entry text to the default text.
        /// </summary>
        protected override void OnAppearing()
        {
            if (CategoryPopupModel.selectedCategoryID != "")
            {
                cat_selected = CategoryPopupModel.selectedCategoryID;
                selected_cat_name = CategoryPopupModel.selectedCategoryName;
                catEntry.Text = CategoryPopupModel.selectedCategoryName;
            }
            else {
                cat_selected = "";
                selected_cat_name = "";
                catEntry.Text = "လုပ်ငန်း အမျိုးအစား အားလုံး";
            }

            if (DivisionPopupModel.selectedDivisionID != "")
            {
                division_selected = DivisionPopupModel.selectedDivisionID;
                divEntry.Text = DivisionPopupModel.selectedDivisionName;                
            }
            else {                
                division_selected = "";
                divEntry.Text = "ပြည်နယ်နှင့်တိုင်းဒေသကြီး အားလုံး";
            }

            if (TownshipPopupModel.selectedTownshipID != "")
            {
                township_selected = TownshipPopupModel.selectedTownshipID;
                tspEntry.Text = TownshipPopupModel.selectedTownshipName;                
            }
            else {
                township_selected = "";
                tspEntry.Text = "မြို့နယ် အားလုံး";
            }
        }

        /// <summary>
        /// Same rules as the category handler: -1 is ignored and 0 clears the filter to null. No
        /// name is kept.
        /// </summary>
        void pickerTownship_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            if (selectedIndex == -1) { }
            else
            {
                var tsp = (Townships)picker.SelectedItem;
                if (selectedIndex == 0)
                {
                    township_selected = null;
                }
                else { township_selected = tsp.Township_ID; }
            }
        }

        /// <summary>
        /// The selected item must be MDivisions, so this handler is only valid for a picker bound
        /// to that type; its ID is division_id.
        /// </summary>
        void pickerDivision_SelectedIndexChanged(System.Object sender, System.EventArgs e)
        {
            var picker = (Picker)sender;
            int selectedIndex = picker.SelectedIndex;

            if (selectedIndex == -1) { }
            else
            {
                var division = (MDivisions)picker.SelectedItem;
                if (selectedIndex == 0)
                {
                    division_selected = null;
                }
                else { division_selected = division.division_id; }
            }
        }

        /// <summary>
        /// The push is not awaited, so the handler returns before navigation ends.
        /// </summary>
        void FreeListing_FreeListingPressed(object sender, EventArgs e)
        {
            BusinessInfo businessPage = new BusinessInfo();
            Navigation.PushAsync(businessPage);
        }

        /// <summary>
        /// A state is required. division_selected is empty until one is chosen, so the search stops
        /// here and asks for it instead of opening results.
        /// </summary>
        void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {           
            name_searched = searchBar.Text;

            if (string.IsNullOrEmpty(division_selected)) {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Choose State !", "ပြည်နယ်နှင့်တိုင်းဒေသကြီးကို ရွေးချယ်ပါ။", "OK", "Cancel"))
                    {
                        // Both buttons close the alert. OK also opens the state list, so the user
                        // can pick one.
                        divEntry_Focused();
                    };
                });
            }
            else
            {                
                // Passes the search text as typed (it may be null or empty), the fixed 0, and the
                // category, township and state filters, any of which may be null or "".
                SearchPage searchPage = new SearchPage(name_searched, 0, cat_selected, township_selected, selected_cat_name, division_selected);
                Navigation.PushAsync(searchPage);
            }
        }

        /// <summary>
        /// Each shortcut handler opens BusinessListPage with a fixed id and title; only those two
        /// values differ between them.
        /// </summary>
        void OnTapHotels(object sender, EventArgs e)
        {
            BusinessListPage busListPage = new BusinessListPage("89428F54-8D4B-4B97-B2D9-ADD7E0F3A991", "ဟိုတယ်များ");
            Navigation.PushAsync(busListPage);
        }

        void OnTapBuses(object sender, EventArgs e)
        {
            BusinessListPage busListPage = new BusinessListPage("D631007B-8BC1-4D3A-868D-52387E3904DD", "အဝေးပြေးကားလိုင်းများ");
            Navigation.PushAsync(busListPage);
        }

        void OnTapAirTicket(object sender, EventArgs e)
        {
            BusinessListPage busListPage = new BusinessListPage("BCBB5E0C-4282-40CB-BA42-B4A832CCACD2", "လေယာဉ်လက်မှတ် ကိုယ်စားလှယ်");
            Navigation.PushAsync(busListPage);
        }

        void OnTapOfficeEquipment(object sender, EventArgs e)
        {
            BusinessListPage busListPage = new BusinessListPage("6B6AFA0D-77C0-405A-9D0E-D97464025069", "ရုံးသုံးစက်ကိရိယာ");
            Navigation.PushAsync(busListPage);
        }

        void OnTapOfficeRentals(object sender, EventArgs e)
        {
            BusinessListPage busListPage = new BusinessListPage("5842E83E-7E9C-44AF-BBDA-C26F73AD2B3F", "ရုံးခန်းအငှားလုပ်ငန်း");
            Navigation.PushAsync(busListPage);
        }

        void OnTapOfficeFurnitures(object sender, EventArgs e)
        {
            BusinessListPage busListPage = new BusinessListPage("011F2050-D584-4973-A4BD-E192B85819FA", "ရုံးသုံးပရိဘောဂများ");
            Navigation.PushAsync(busListPage);
        }

        /// <summary>
        /// Only pushes the list page; the choice made there reaches this page through OnAppearing's
        /// reads of the popup model.
        /// </summary>
        void catEntry_Focused()
        {
            CategoriesList categoriesList = new CategoriesList();
            Navigation.PushAsync(categoriesList);
        }

        void tspEntry_Focused()
        {
            // Passes the current state id, which may be "" or null if no state is chosen.
            TownshipsList townshipsList = new TownshipsList(division_selected);
            Navigation.PushAsync(townshipsList);
        }
        
        void divEntry_Focused()
        {
            DivisionList divisionList = new DivisionList();
            Navigation.PushAsync(divisionList);
        }

        /// <summary>
        /// Same prompt as the search handler, awaited directly rather than run through
        /// BeginInvokeOnMainThread. OK opens the state list; Cancel does nothing.
        /// </summary>
        async void ShowChooseStateAlert()
        {
            if (await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Choose State !", "ပြည်နယ်နှင့်တိုင်းဒေသကြီးကို ရွေးချယ်ပါ။", "OK", "Cancel"))
            {
                divEntry_Focused();
            }
        }
    }
}
