/*
 * Shows a paged list of businesses matching a name, category, township and division search, and
 * loads the next page from BusinessRepository when the last row scrolls into view. The list is an
 * ObservableCollection that is also the BindingContext, so rows added by BindSearchList appear
 * without rebinding, and isLoading stops scrolling from starting a second load while one is
 * pending. Tap handlers take the row's BusinessApiDTO from the tapped image's BindingContext and
 * open a phone call, website, email, social profile or a map page for it.
 */
using TorbeRo.Model;
using TorbeRo.Repositories;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TorbeRo.View
{
    public partial class SearchPage : ContentPage
    {
        private string name, townshipID, strCategory;

        private readonly ObservableCollection<BusinessApiDTO> lstBusiness = new ObservableCollection<BusinessApiDTO>();

        private BusinessRepository businessRepository = new BusinessRepository();

        private bool isLoading;
        /// <summary>
        /// Page number passed to the repository; it starts at the caller's value and goes up by one
        /// for each scroll load.
        /// </summary>
        private int page_count;
        private string categoryID;
        private string divisionID;
        private Map map;

        public SearchPage(string name, int page, string category, string township, string catName, string division)
        {
            this.name = name;
            page_count = page;
            categoryID = category;
            townshipID = township;
            strCategory = catName;
            divisionID = division;
            // The title falls back to "Search Result" when no category name is given or it equals
            // "All Categories" ignoring case.
            if (String.IsNullOrEmpty(catName) || catName.ToUpper().Equals("ALL CATEGORIES"))
            {
                this.Title = "Search Result";
            }
            else
            {
                this.Title = catName;
            }

            BindingContext = lstBusiness;
            InitializeComponent();
            // BindSearchList is not awaited, so the constructor goes on while the first page is
            // still being fetched and rows are added later. It runs after InitializeComponent
            // because an empty result (offline) comes back at once and shows lblMsg.
            this.BindSearchList();

            // Loads the next page when the last row appears, unless a load is already pending or
            // the list is empty.
            businessList.ItemAppearing += (sender, e) => {
                if (isLoading || lstBusiness.Count == 0) return;

                var item = (BusinessApiDTO)e.Item;
                if (item == lstBusiness[lstBusiness.Count - 1])
                {
                    LoadItems();
                }
            };
        }


        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            await Navigation.PushModalAsync(new RootPageDetail());
        }

        private async Task BindSearchList()
        {
            IEnumerable<BusinessApiDTO> lst = await businessRepository.GetBusinessAsyncApi(name, categoryID, townshipID, divisionID, page_count);
            // The no-results label is shown only when page 0 comes back empty; an empty later page
            // simply adds no rows.
            if (lst.Count() == 0 && page_count == 0)
            {
                lblMsg.IsVisible = true;
            }
            foreach (var bus in lst)
            {
                // The category name is wrapped in parentheses on the DTO itself, so the details
                // page receives the wrapped name too.
                bus.CatName = "(" + bus.CatName + ")";
                lstBusiness.Add(bus);
            }
        }

        /// <summary>
        /// page_count is raised before the fetch, so BindSearchList asks the repository for the
        /// next page.
        /// </summary>
        async Task LoadItems()
        {
            page_count = page_count + 1;
                isLoading = true;
                var title = this.Title;
                this.Title = "Loading";
                actLoading.IsRunning = true;
                // The fetch runs once, two seconds later, because the callback returns false.
                // isLoading is cleared, and the title put back, when its rows have arrived.
                Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                {
                    BindSearchList().ContinueWith(fetch =>
                    {
                        this.Title = title;
                        isLoading = false;
                        actLoading.IsRunning = false;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                    return false;
                });
         }
        /// <summary>
        /// Dials the first comma-separated number in Phones with its dashes removed; e.g. "01-234,
        /// 05-678" becomes "tel:01234".
        /// </summary>
        public void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            var business = ((Image)sender).BindingContext as BusinessApiDTO;
            string phone = business.Phones.Split(',')[0].Trim();
            phone = phone.Replace("-", "");
            Device.OpenUri(new Uri(String.Format("tel:{0}", phone)));

        }

        void businessList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // The details page gets the current title, which reads "Loading" while a page load
                // is pending.
                var bussinessDetailsPage = new BussinessDetailsPage((BusinessApiDTO)e.SelectedItem, Title);
                ((ListView)sender).SelectedItem = null; // de-select the row
                Navigation.PushAsync(bussinessDetailsPage);
            }
        }

        void OnTapGestureRecognizerTappedWebsite(object sender, EventArgs e)
        {
            // Uses the first Website entry, strips its scheme, keeps the text before any comma and
            // opens it over http; any exception, such as from an empty list or an unusable URI, is
            // swallowed.
            List<Website> website = ((TorbeRo.Model.BusinessApiDTO)((Image)sender).BindingContext).Website;
            string strWeb = "";
            try
            {
                if (website != null)
                {
                    strWeb = website[0].URL.Trim();
                    strWeb = strWeb.Replace("https://", "").Replace("http://", "");
                    strWeb = strWeb.Split(',')[0].Trim();
                }
            
            Device.OpenUri(new Uri("http://" + strWeb));
            }
            catch (Exception)
            {
            }
        }

        void OnTapGestureRecognizerTappedEmail(object sender, EventArgs e)
        {
            // Only the first comma-separated address is used, opened as a mailto URI with an empty
            // subject and body.
            string strEmail = ((TorbeRo.Model.BusinessApiDTO)((Image)sender).BindingContext).Emails.Trim();
            strEmail = strEmail.Split(',')[0].Trim();
            try
            {
                string subject = String.Empty;
                string strBody = String.Empty;
                Device.OpenUri(new Uri(String.Format("mailto:{0}?subject={1}&body={2}", strEmail, subject, strBody)));
        
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Cleans the first SocialProfile URL like the website handler, and also removes a leftover
        /// "https:" or "http:" without slashes after the comma split.
        /// </summary>
        void OnTapGestureRecognizerTappedFacebook(object sender, EventArgs e)
        {
            List<SocialProfile> fb = ((TorbeRo.Model.BusinessApiDTO)((Image)sender).BindingContext).SocialProfile;
            string strSocial = "";
            try
            {
                if (fb != null)
                {
                    strSocial = fb[0].URL.Trim();
                    strSocial = strSocial.Replace("https://", "").Replace("http://", "");
                    strSocial = strSocial.Split(',')[0].Replace("https:", "").Replace("http:", "");
                    strSocial = strSocial.Trim();
                }
                Device.OpenUri(new Uri("http://" + strSocial));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does nothing when offline or when the row has no GoogleMap list; otherwise builds a map
        /// with one pin per location, labelled with its title and the business address, and opens
        /// it in a modal Direction page.
        /// </summary>
        async void OnTapGestureRecognizerTappedMap(object sender, EventArgs e)
        {
            var img = (sender as Image);
            List<GoogleMap> gmap = ((TorbeRo.Model.BusinessApiDTO)img.BindingContext).GoogleMap;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    if (gmap != null)
                    {
                        Map map = new Map()
                        {
                            IsShowingUser = false,
                            HeightRequest = 250,
                            WidthRequest = 960,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };

                        foreach (var p in gmap)
                        {
                            // Each location re-centres the map on a 2-mile radius, so the last
                            // location in the list sets the view the map opens on.
                            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(p.Lat, p.Lng),
                                Distance.FromMiles(2)));

                            Position position = new Position(p.Lat, p.Lng);
                            Pin pin = new Pin
                            {
                                Type = PinType.Place,
                                Position = position,
                                Label = p.Title,
                                Address = ((TorbeRo.Model.BusinessApiDTO)img.BindingContext).Address,
                            };
                            map.Pins.Add(pin);

                        }

                        var isDefaultLogoVisible = ((TorbeRo.Model.BusinessApiDTO)img.BindingContext).IsDefaultLogoVisible;
                        var bizName = ((TorbeRo.Model.BusinessApiDTO)img.BindingContext).Name;
                        var dmap = new Direction(map, isDefaultLogoVisible, bizName);

                        await Navigation.PushModalAsync(dmap);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while building or opening the map is shown to the user as an
                    // alert.
                    await DisplayAlert("Error Message", ex.Message, "OK");
                }
            }
        }
    }
}
