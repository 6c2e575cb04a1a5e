/*
 * Shows a paged, searchable list of businesses for one category. Results come from
 * BusinessRepository and are appended to one observable collection, which is the page's binding
 * context. The constructor requests page 0, and scrolling to the last item calls LoadItems for the
 * next page while _isLoading blocks overlapping loads. Search and cancel handlers clear the list,
 * reset the page count and bump _searchCount, so replies to earlier searches are dropped when they
 * arrive. Image tap handlers read the bound BusinessApiDTO to open the dialer, browser, mail
 * client or a modal map page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using TorbeRo.Model;
using TorbeRo.Repositories;
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using static System.String;

namespace TorbeRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessListPage : ContentPage
    {
        private readonly BusinessRepository _businessRepository = new BusinessRepository();

        /// <summary>
        /// The only list bound to the view: BindSearchList appends to it, and a new search clears
        /// it.
        /// </summary>
        private readonly ObservableCollection<BusinessApiDTO> _lstBussiness =
            new ObservableCollection<BusinessApiDTO>();

        private string _categoryId = "";
        private bool _isLoading;
        /// <summary>
        /// Page index sent to the repository, zero for the first page; after two scroll loads it is
        /// 2.
        /// </summary>
        private int _pageCount;
        /// <summary>
        /// Search counter that BindSearchList and LoadItems capture before waiting and compare
        /// afterwards to recognise stale results.
        /// </summary>
        private int _searchCount;
        private Map _map;

        public BusinessListPage(string categoryID, string categoryName)
        {
            InitializeComponent();
            // A name of "ALL CATEGORIES" in any letter case, or an empty name, gives the generic
            // title.
            if (categoryName.ToUpper().Equals("ALL CATEGORIES") || IsNullOrEmpty(categoryName))
            {
                Title = "Search Result";
            }
            else
            {
                Title = categoryName;
            }

            lblMsg.IsVisible = false;
            _categoryId = categoryID;
            // Not awaited, so the constructor finishes while page 0 is still loading; _searchCount
            // is 0 at this point.
            BindSearchList(_categoryId, _pageCount, searchBar.Text);

            BindingContext = _lstBussiness;

            businessList.ItemAppearing += (sender, e) =>
            {
                if (_isLoading) return;
                if (_lstBussiness.Count == 0) return;
                // Only the appearance of the current last row loads more; with 10 items, showing
                // the item at index 9 calls LoadItems.
                if (e.Item != _lstBussiness[_lstBussiness.Count - 1]) return;
                LoadItems();
            };

            // Connectivity is checked once, at construction, to set the offline label.
            if (CrossConnectivity.Current.IsConnected)
            {
                lblMessage.IsVisible = false;
            }
            else
            {
                lblMessage.IsVisible = true;
            }
        }

        /// <summary>
        /// Callers continue before results arrive; a page that comes after a newer search or
        /// clearing has emptied the list is dropped. An empty first page (pageCount 0) shows
        /// "No record found!" when online, or an alert when offline; empty later pages change
        /// nothing visible.
        /// </summary>
        private async Task BindSearchList(string categoryId, int pageCount, string name)
        {
            var search = _searchCount;
            var businesses = await _businessRepository.GetBusinessAsyncApiByCategory(categoryId, pageCount, name);
            // Example: this call captured 1, and the user searched again, making the counter 2, so
            // these results are dropped.
            if (search != _searchCount)
            {
                return;
            }
            if (businesses.Count() == 0 && pageCount == 0)
            {
                if (_businessRepository.CheckConnection())
                {
                    lblMsg.IsVisible = true;
                }
                else
                {
                    lblMessage.IsVisible = false;
                    await
                        DisplayAlert("Information",
                            "Network is unavailable.\n Please check your internet connection.",
                            "OK");
                }
            }
            else
            {
                lblMsg.IsVisible = false;
            }
            foreach (var b in businesses)
            {
                // Township is rewritten in place on each DTO to carry the State after the
                // separator characters, so the list shows both in one field.
                b.Township = b.Township + "၊ " + b.State + "။";
                _lstBussiness.Add(b);
            }
        }

        /// <summary>
        /// Advances to the next page at once, then fetches after a two-second one-shot timer.
        /// _isLoading is cleared when the fetch has finished, so pages come in order.
        /// </summary>
        private async Task LoadItems()
        {
            _pageCount++;
            _isLoading = true;
            actLoading.IsRunning = true;
            var search = _searchCount;
            // The callback returns false, so the timer fires once; the continuation runs on the UI
            // synchronization context so the indicator and flag change on the UI thread.
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                // A search in the meantime has asked for its own first page; this one is not fetched.
                var fetch = search == _searchCount ? BindSearchList(_categoryId, _pageCount, searchBar.Text) : Task.CompletedTask;
                fetch.ContinueWith(done =>
                {
                    actLoading.IsRunning = false;
                    _isLoading = false;
                }, TaskScheduler.FromCurrentSynchronizationContext());
                return false;
            });
        }

        public void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {
            // Only the first comma-separated number is dialled, with hyphens removed; "09-123,
            // 01-456" becomes "09-123" and then "09123".
            var phone = ((BusinessApiDTO) ((Image) sender).BindingContext).Phones.Split(',')[0].Trim();
            phone = phone.Replace("-", "");
            Device.OpenUri(new Uri(string.Format("tel:{0}", phone)));
        }

        private void SearchBar_CancelButtonClick(object sender, EventArgs e)
        {
            // The list reloads unfiltered only when the box is empty; otherwise cancel changes
            // nothing.
            if (searchBar.Text == "")
            {
                _lstBussiness.Clear();
                _pageCount = 0;
                _searchCount++;
                BindSearchList(_categoryId, _pageCount, searchBar.Text);
            }
        }

        private void SearchBar_SearchButtonPressed(object sender, EventArgs e)
        {
            _lstBussiness.Clear();
            _pageCount = 0;
            // Bumping the counter before fetching makes pending page fetches and any waiting
            // LoadItems timer skip their results.
            _searchCount++;
            BindSearchList(_categoryId, _pageCount, searchBar.Text);
        }

        private void businessList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                var bussinessDetailsPage = new BussinessDetailsPage((BusinessApiDTO) e.SelectedItem, Title);
                ((ListView) sender).SelectedItem = null;
                Navigation.PushAsync(bussinessDetailsPage);
            }
        }

        private void OnTapGestureRecognizerTappedWebsite(object sender, EventArgs e)
        {
            var website = ((BusinessApiDTO) ((Image) sender).BindingContext).Website;
            var data = "";
            try
            {
                if (website != null)
                {
                    data = website[0].URL.Trim();
                    data = data.Replace("https://", "").Replace("http://", "");
                    data = data.Split(',')[0].Trim();
                }
                // Exceptions from building or opening the address are caught, and the tap then
                // does nothing visible.
                Device.OpenUri(new Uri("http://" + data));
            }
            catch (Exception)
            {
            }
        }

        private void OnTapGestureRecognizerTappedEmail(object sender, EventArgs e)
        {
            var email = ((BusinessApiDTO) ((Image) sender).BindingContext).Emails.Trim();
            // Only the first comma-separated address is used.
            email = email.Split(',')[0].Trim();
            try
            {
                var subject = string.Empty;
                var message = string.Empty;
                // Subject and body are empty, so the mail client opens with only the recipient
                // filled in.
                Device.OpenUri(new Uri(string.Format("mailto:{0}?subject={1}&body={2}", email, subject, message)));
            }
            catch (Exception)
            {
            }
        }

        private void OnTapGestureRecognizerTappedFacebook(object sender, EventArgs e)
        {
            var website = ((BusinessApiDTO) ((Image) sender).BindingContext).SocialProfile;
            var data = "";
            try
            {
                if (website != null)
                {
                    data = website[0].URL.Trim();
                    data = data.Replace("https://", "").Replace("http://", "");
                    data =
                        data.Split(',')[0].Replace("https:", "")
                            .Replace("http:", "");
                    data = data.Trim();
                }
                Device.OpenUri(new Uri("http://" + data));
            }
            catch (Exception)
            {
            }
        }

        private async void OnTapGestureRecognizerTappedMap(object sender, EventArgs e)
        {
            var img = (Image) sender;
            var googlemap = ((BusinessApiDTO) img.BindingContext).GoogleMap;

            // Taps while offline, or on a business without map data, return without any message.
            if (!CrossConnectivity.Current.IsConnected) return;
            try
            {
                if (googlemap == null) return;
                var map = new Map
                {
                    IsShowingUser = false,
                    HeightRequest = 250,
                    WidthRequest = 960,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                // Each location gets its own pin; MoveToRegion runs per item, so the final view
                // centres on the last location with a two-mile radius.
                foreach (var item in googlemap)
                {
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(item.Lat, item.Lng),
                        Distance.FromMiles(2)));
                    var position = new Position(item.Lat, item.Lng);
                    var pin = new Pin
                    {
                        Type = PinType.Place,
                        Position = position,
                        Label = item.Title,
                        Address = ((BusinessApiDTO) img.BindingContext).Address
                    };
                    map.Pins.Add(pin);
                }
                var isDefaultLogoVisible = ((BusinessApiDTO) img.BindingContext).IsDefaultLogoVisible;
                var name = ((BusinessApiDTO) img.BindingContext).Name;
                var direction = new Direction(map, isDefaultLogoVisible, name);
                await Navigation.PushModalAsync(direction);
            }
            catch (Exception ex)
            {
                // Failures in building the map or pushing the page are shown as an alert with the
                // exception message.
                await DisplayAlert("Error Message", ex.Message, "OK");
            }
        }
    }
}
