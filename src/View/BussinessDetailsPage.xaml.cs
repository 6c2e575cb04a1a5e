/*
 * Shows one business record as a page of tabs and fills them in code from a BusinessApiDTO. The
 * constructor stores the record and the category, then BindTitle settles the title and calls
 * BindBussinessDetails. That method binds the same record to four tabs and builds tappable phone,
 * email, website and Facebook rows, an HTML profile and product view, a map, opening hours, and a
 * gallery of a YouTube thumbnail and photos. It removes tabs that have no data to show. Taps lead
 * to PhoneCall, which checks the phone permission before dialing, or to the browser, the mail app
 * or ImageFSView, while OnAppearing and OnDisappearing swap the source of wvYoutube.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Contracts;
using TorbeRo.Helper;
using TorbeRo.Model;
using TorbeRo.Repositories;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using Net = System.Net;
using Plugin.Connectivity;
using System.Text.RegularExpressions;
using Plugin.Share;


namespace TorbeRo.View
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BussinessDetailsPage : MasterDetailPage
    {

        BusinessRepository businessRepository = new BusinessRepository();
        /// <summary>
        /// The category the page was opened under. BindTitle replaces it with the record's own
        /// category, and BindBussinessDetails uses it to leave the current category out of the
        /// other-categories list.
        /// </summary>
        String strCategory = String.Empty;
        /// <summary>
        /// The record shown on every tab. BindBussinessDetails rewrites its Name and FullAddress in
        /// place.
        /// </summary>
        BusinessApiDTO bizDTO = new BusinessApiDTO();

        public BussinessDetailsPage(BusinessApiDTO businessDTO, String category)
        {

            // Must run before BindTitle, because the binding code uses the XAML-named elements
            // (tabProfile, slPhones, wvProduct and the rest).
            InitializeComponent();

            strCategory = category;
            bizDTO = businessDTO;

            // The binding chain runs synchronously until its first awaited call, so the tabs are
            // mostly built before the constructor returns.
            BindTitle();
        }

        WebView wvYoutube = new WebView { HeightRequest = 250 };
        /// <summary>
        /// Stays empty until a YouTube link is found during binding. It is the address OnAppearing
        /// loads and the one the thumbnail tap opens.
        /// </summary>
        String youUrl = "";

        protected override void OnDisappearing()
        {
            // Points the web view at a placeholder page while this page is off screen, so it no
            // longer holds the video page.
            wvYoutube.Source = "about:page";
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Binding runs in the constructor, so by the first appearance youUrl already holds the
            // video address if one was found, or is still empty.
            wvYoutube.Source = youUrl;
        }

        private async void BindTitle()
        {

            // The comparison ignores case. For example, "All Categories" becomes "ALL CATEGORIES",
            // matches, and the title falls back to CatName.
            if (String.IsNullOrEmpty(strCategory) || strCategory.ToUpper().Equals("ALL CATEGORIES"))
            {
                strCategory = bizDTO.CatName;
            }

            Title = strCategory;

            // Called only after strCategory has its final value, because the other-categories
            // filter compares against it.
            BindBussinessDetails();
        }

        private async void BindBussinessDetails()
        {

            BusinessApiDTO busInfo = bizDTO;

            // The trailing space stays on the record, so the map pin label built later also
            // carries it.
            busInfo.Name = busInfo.Name + " ";
            // For example, Address "12 Main St" and Township "North" give "12 Main St North။".
            busInfo.FullAddress = busInfo.Address + " " + busInfo.Township + "။";

            // All four tabs share one binding context, so their XAML bindings read the same edited
            // record.
            tabProfile.BindingContext = busInfo;
            tabAboutUs.BindingContext = busInfo;
            tabVisitUs.BindingContext = busInfo;
            tabGallery.BindingContext = busInfo;

            // Entries are split on commas without trimming. For example, "01-234, 09-555" gives
            // the labels "01234" and " 09555".
            var cPhone = busInfo.Phones.Split(',').ToList();
            var cntP = 0;
            foreach (var ph in cPhone)
            {
                cntP++;
                // cntP counts every entry, but only the first three become labels.
                if (cntP < 4)
                {
                    var l = new Label
                    {
                        Text = ph.Replace("-", ""),
                        FontSize = 14,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.Blue,

                        GestureRecognizers = {
                            new TapGestureRecognizer {
                                // The lambda captures the entry with its dashes still in it.
                                // PhoneCall strips non-digits itself.
                                Command = new Command(() => {
                                    PhoneCall(ph);
                                })
                            }
                        }
                    };

                    slPhones.Children.Add(l);
                }
            }

            var strEmail = busInfo.Emails;

            if (!String.IsNullOrEmpty(strEmail))
            {
                //if one email only then go thru
                var ems = strEmail.Split(',');
                strEmail = ems[0].Trim();

                slEmail.Children.Add(
                    new Xamarin.Forms.Image
                    {
                        Source = "Email.jpg",
                        WidthRequest = 24,
                        HeightRequest = 24,
                    }
                );

                var emailTap = new TapGestureRecognizer();
                emailTap.Tapped += (s, e) =>
                {
                    // Opens the mail app with the address filled in and an empty subject and body.
                    Device.OpenUri(new Uri(String.Format("mailto:{0}?subject={1}&body={2}", strEmail, String.Empty, String.Empty)));
                };

                slEmail.Children.Add(new Label
                {
                    Text = strEmail,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Blue,
                    GestureRecognizers = {
                        emailTap
                    }
                });
            }

            var strWebsite = "";

            var web = busInfo.Website;
            if (web != null)
            {
                // If the first entry has no URL, the icon and an empty label are still added.
                if (web[0].URL != null)
                {
                    strWebsite = web[0].URL;
                    strWebsite = strWebsite.Replace("https://", "").Replace("http://", "");
                    strWebsite = strWebsite.Split(',')[0].Trim();
                }

                slWebsite.Children.Add(
                    new Xamarin.Forms.Image
                    {
                        Source = "Website.jpg",
                        WidthRequest = 24,
                        HeightRequest = 24,
                    }
                );

                var websiteTap = new TapGestureRecognizer();
                websiteTap.Tapped += (s, e) =>
                {
                    Device.OpenUri(new Uri("http://" + ((Label)s).Text));
                };

                slWebsite.Children.Add(new Label
                {
                    Text = strWebsite,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Blue,
                    GestureRecognizers = {
                        websiteTap
                    }

                });
            }

            var strFB = "";

            var sp = busInfo.SocialProfile;
            // The flag is a string compared exactly, so only "True" shows the Facebook row; "true"
            // does not.
            if (busInfo.IsFacebookVisible == "True")
            {

                if (sp[0].URL != null)
                {
                    strFB = sp[0].URL.Trim();
                    strFB = strFB.Replace("https://", "").Replace("http://", "");

                    //if one website url, go
                    strFB = strFB.Split(',')[0].Replace("https:", "").Replace("http:", "");
                    strFB = strFB.Trim();
                }


                slFacebook.Children.Add(
                    new Xamarin.Forms.Image
                    {
                        Source = "facebookDetail",
                        WidthRequest = 24,
                        HeightRequest = 24,
                    }
                );

                var facebookTap = new TapGestureRecognizer();
                facebookTap.Tapped += (s, e) =>
                {
                    Device.OpenUri(new Uri("http://" + ((Label)s).Text));
                };

                slFacebook.Children.Add(new Label
                {
                    Text = strFB,
                    FontSize = 14,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Blue,
                    GestureRecognizers = {
                        facebookTap
                    }
                });
            }


            var oc = busInfo.OtherBusinessCategories;

            if (oc != null)
            {

                // The heading is added whenever the list exists, even if every entry matches the
                // current category and no bullets follow.
                slOtherCategories.Children.Add(
                    new Label
                    {
                        Text = "Other Bussiness Categories",
                        FontFamily = "Zawgyi-One.ttf#Zawgyi-One",
                        FontSize = 18,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.PaleVioletRed,
                    }
                );

                foreach (OtherBusinessCategory c in oc)
                {
                    // The raw Text is compared with strCategory case-sensitively and before HTML
                    // decoding, so an encoded name does not match its decoded title.
                    if (!strCategory.Equals(c.Text))
                    {
                        slOtherCategories.Children.Add(
                            new Label
                            {
                                Text = "• " + Net.WebUtility.HtmlDecode(c.Text),
                                FontFamily = "Zawgyi-One.ttf#Zawgyi-One",
                                FontSize = 14,
                                FontAttributes = FontAttributes.Bold,
                            }
                        );
                    }
                }

            }


            // Collects the HTML body for wvProduct: an optional profile section followed by the
            // product and service list.
            var productList = "";


            var abtUs = busInfo.BusinessProfile;

            if (!String.IsNullOrEmpty(abtUs))
            {
                var str = abtUs;

                // Tags and &nbsp; are removed from the decoded text. If nothing is left, no
                // profile heading is written.
                str = Regex.Replace(Net.WebUtility.HtmlDecode(str), @"<[^>]+>|&nbsp;", "").Trim();

                if (!string.IsNullOrEmpty(str))
                {
                    // str was already decoded above. Decoding again and then encoding escapes the
                    // text exactly once. For example, "A & B" is written as "A &amp; B".
                    str = Net.WebUtility.HtmlEncode(Net.WebUtility.HtmlDecode(str));
                    productList += "<h3>Bussiness Profile</h3>" + "<p class=\"mmzg\">" + str + "</p>";
                }
            }


            var p = busInfo.Specialization;
            if (p == null)
            {
                // The About tab is removed whenever there are no specializations, even if a
                // profile paragraph was built.
                bussinessDetails.Children.Remove(tabAboutUs);
            }


            if (p != null)
            {
                productList += "<h3>Product / Service</h3>";
                foreach (Specialization sp1 in p)
                {
                    productList += "<p class=\"mmzg\">" + Net.WebUtility.HtmlEncode(Net.WebUtility.HtmlDecode(sp1.Value)) + "</p>";
                }

            }


            HtmlWebViewSource html = new HtmlWebViewSource();

            // The font face URL is relative and resolves against the BaseUrl set below, so the
            // mmzg paragraphs render in Zawgyi-One.
            html.Html = @"<html><style type=""text/css"">" +
                                        @"@font-face {font-family: Zawgyi-One;" +
                                        @"src: url('Zawgyi-One.ttf')}" +
                                        @".mmzg {font-family: Zawgyi-One;}" +
                                        @"</style>" +
                                        @"<body>" + productList + "</body></html>";

            // The platform IBaseUrl service supplies the folder where the bundled font file is
            // found.
            html.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
            wvProduct.Source = html;


            var gm = busInfo.GoogleMap;
            var ohList = busInfo.WorkingHour;

            if (gm == null && ohList == null)
            {
                // The Visit tab is removed only when both the map data and the working hours are
                // missing.
                bussinessDetails.Children.Remove(tabVisitUs);
            }

            // The map area stays hidden until at least one pin is added.
            slMap.IsVisible = false;
            // The map needs network tiles, so offline it stays hidden. Any failure while building
            // it is shown to the user instead of ending the page build.
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    if (gm != null)
                    {

                        var map = new Map
                        {
                            IsShowingUser = false,
                            HeightRequest = 250,
                            WidthRequest = 960,
                            VerticalOptions = LayoutOptions.FillAndExpand

                        };

                        foreach (var phm in gm)
                        {
                            // Each location moves the map, so the last location in the list
                            // becomes the centre, shown with a 2-mile radius.
                            map.MoveToRegion(MapSpan.FromCenterAndRadius(
                                    new Position(phm.Lat, phm.Lng), Distance.FromMiles(2)));

                            //initial the position that we want to target on the map
                            var pin1Position = new Position(phm.Lat, phm.Lng);

                            //create custom pin and add the pin object
                            var pin = new Pin
                            {
                                Type = PinType.Place,
                                Position = pin1Position,
                                Label = busInfo.Name,
                                Address = busInfo.Address
                            };

                            //add pin into the map
                            map.Pins.Add(pin);
                            // Becomes true only if gm has at least one location.
                            slMap.IsVisible = true;

                        }

                        //add map object into the object
                        slMap.Children.Add(map);
                    }


                }
                catch (Exception ex)
                {
                    // This is the only awaited call in the method, so the code below runs after
                    // the user closes this alert.
                    await DisplayAlert("Error Message", ex.Message, "OK");
                }

            }

            /* opening hour from list */
            if (ohList != null)
            {
                // Only one remark label is kept; each remark row replaces the label from the one
                // before.
                var oh = new Label();
                // Becomes true once any row has a remark, which decides whether the remark label
                // is added at the end.
                var isSentence = false;

                slOpeningHour.Children.Add(
                    new Label
                    {
                        Text = "Working Hours",
                        FontSize = 18,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.PaleVioletRed,
                    }
                );
                // The picker lists only rows without a remark, in the order the list gives them.
                var myPicker = new Picker { Title = "Opening Hour", VerticalOptions = LayoutOptions.CenterAndExpand };

                foreach (var oh1 in ohList)
                {
                    // Rows with a remark become the remark label instead of picker items.
                    if (oh1.Remark.Length > 0)
                    {
                        isSentence = true;
                        oh = new Label
                        {
                            Text = oh1.Remark,
                            FontAttributes = FontAttributes.Italic,
                            FontFamily = "Zawgyi-One.ttf#Zawgyi-One",
                            FontSize = 14,
                            TextColor = Color.Green
                        };
                    }
                    else
                    {
                        // Day is parsed as an integer and cast to DayTypes, so the enum's name for
                        // that number starts the item, followed by the open and closed times.
                        myPicker.Items.Add((CommonEnums.DayTypes)(int.Parse(oh1.Day)) + " " + oh1.Open + " " + oh1.Closed);
                    }
                }
                //date set
                if (ohList.Count() > 1)
                {
                    // DayOfWeek counts Sunday as 0, and the picker rows are Monday first, so
                    // Monday gives 0 and Sunday 6. It assumes one row per day.
                    myPicker.SelectedIndex = ((int)DateTime.Now.DayOfWeek + 6) % 7;
                    // Added only when the list has more than one row, remark rows included.
                    slOpeningHour.Children.Add(myPicker);
                }

                if (isSentence)
                {
                    slOpeningHour.Children.Add(oh);
                }

            }

            // Checked again here, so the gallery and video are built only online.
            if (CrossConnectivity.Current.IsConnected)
            {
                var vl = busInfo.VideoLink;
                var id = "";

                var photoList = busInfo.Photos;

                if ((vl == null) && (photoList == null))
                {
                    // Only reached when online, so offline the Gallery tab stays, showing the
                    // message below.
                    bussinessDetails.Children.Remove(tabGallery);
                }

                if (vl != null)
                {
                    // Only the first video link is looked at, and only when its Type is exactly
                    // "youtube".
                    if (vl[0].Type == "youtube")
                    {
                        youUrl = vl[0].Url.Trim();
                        id = vl[0].Url.Trim();
                        id = id.Replace("https://www.youtube.com/watch?v=", "");
                        id = id.Replace("&feature=youtu.be", "");
                        id = id.Trim();

                        var strthumb = "https://img.youtube.com/vi/" + id + "/0.jpg";

                        var thumb = new Xamarin.Forms.Image
                        {
                            Source = strthumb,
                            Aspect = Aspect.Fill,
                            GestureRecognizers = {
                                new TapGestureRecognizer {
                                Command = new Command(() => {
                                    // youUrl is read when the tap happens, not when the thumbnail
                                    // is built.
                                    OnTapped(youUrl);
                                })
                                }
                            },
                            WidthRequest = 150,
                            HeightRequest = 200
                        };

                        slYouTube.Children.Add(thumb);
                    }
                }
                else
                {
                    // Hidden only when there is no video list. A list whose first entry is not
                    // YouTube leaves the strip visible and empty.
                    slYouTube.IsVisible = false;
                }

                if (photoList != null)
                {
                    try
                    {


                        foreach (Photo photo in photoList)
                        {

                            TapGestureRecognizer tapImageGestureRecognizer = new TapGestureRecognizer();
                            // Each handler captures its own photo and the whole list, so the
                            // full-screen view opens on the tapped photo with all photos
                            // available.
                            tapImageGestureRecognizer.Tapped += (sender, e) =>
                            {

                                var pInfo = new ImageFSView(photo, photoList);

                                // The push is not awaited, so the tap handler returns at once.
                                Navigation.PushAsync(pInfo);

                            };


                            // Photos without a src that is an absolute URL are skipped; they stay in
                            // photoList but get no thumbnail.
                            if (Uri.TryCreate(photo.src, UriKind.Absolute, out Uri photoUri))
                            {

                                // Images are cached for five days (TimeSpan(5, 0, 0, 0)), so they
                                // are not downloaded again on every visit.
                                Xamarin.Forms.Image img = new Xamarin.Forms.Image
                                {
                                    Source = new UriImageSource
                                    {
                                        Uri = photoUri,
                                        CachingEnabled = true,
                                        CacheValidity = new TimeSpan(5, 0, 0, 0)
                                    },

                                    Aspect = Aspect.AspectFit,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    WidthRequest = 150,
                                    HeightRequest = 200,
                                };

                                // The tap handler is attached to the image, and the image is then
                                // wrapped in a PinchToZoomContainer.
                                img.GestureRecognizers.Add(tapImageGestureRecognizer);

                                slPhoto.Children.Add(
                                        new PinchToZoomContainer
                                        {
                                            Content = img,
                                        }
                                    );
                            }
                        }

                    }
                    catch (Exception)
                    {

                    }

                }

            }
            else
            {
                // Offline the map and gallery stay empty, and this label explains why.
                lblMsg.Text = "No Internet Connection Available!";
                lblMsg.IsVisible = true;
            }

            /* end collect image or video */
        }

        /// <summary>
        /// Checks the phone permission and asks for it if it has not been granted. Once granted, it
        /// passes the digits to the platform IDialer. Any exception is caught and ignored.
        /// </summary>
        private async void PhoneCall(string ph)
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);

                if (status != PermissionStatus.Granted)
                {
                    //CALL_PHONE
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Phone);

                    // If the result has no entry for Phone, status keeps the value from the first
                    // check.
                    if (results.ContainsKey(Permission.Phone))
                        status = results[Permission.Phone];
                }

                if (status == PermissionStatus.Granted)
                {
                    // If no platform implementation is registered, nothing is dialed and no
                    // message is shown.
                    var dialer = DependencyService.Get<IDialer>();

                    if (dialer != null)
                    {
                        // Regex below strips dashes
                        var phone_digits_only = Regex.Replace(ph, "[^0-9]", "");
                        await dialer.DialAsync(phone_digits_only);
                    }
                }
                else if (status != PermissionStatus.Unknown)
                {
                    // A status of Unknown shows nothing; any other state that is not Granted shows
                    // this alert.
                    await DisplayAlert("Permission Denied", "Cannot call this number, try again.", "OK");
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Wraps the given address in a borderless iframe that allows full screen, then in a
        /// minimal HTML page. For example, "v" gives &lt;html&gt;&lt;body&gt;&lt;iframe src="v"
        /// frameborder="0" allowfullscreen&gt;&lt;/iframe&gt;&lt;/body&gt;&lt;/html&gt;.
        /// </summary>
        public string BuildEmbedUrl(string videoSource)
        {
            var iframe = String.Format(@"<iframe src=""{0}"" frameborder=""0"" allowfullscreen></iframe>", videoSource);
            return BuildFinalHtml(iframe);
        }

        private string BuildFinalHtml(string iframe)
        {
            return String.Format(@"<html><body>{0}</body></html>", iframe);
        }

        private async void OnTapped(String youtubeUrl)
        {
            // Opens the video address outside the app through CrossShare, not in wvYoutube.
            await CrossShare.Current.OpenBrowser(youtubeUrl);
        }

    }
}
