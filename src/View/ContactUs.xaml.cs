/*
 * Wires the page's phone and website labels to tap actions: a phone tap checks or requests the
 * phone permission and passes the number's digits to a platform dialer resolved through
 * DependencyService, while the website tap opens the label's text as a URI.
 */
using TorbeRo.Contracts;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorbeRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactUs : ContentPage
    {    

        public ContactUs()
        {
            // Must run before AddGestureRecognizers, because the labels it uses are created when
            // the XAML loads.
            InitializeComponent();
            this.Title = "Contact Us";

            AddGestureRecognizers();
        }
       
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();
            // Returning true marks the back press as handled, so the page is left only through the
            // PopAsync above.
            return true;
        }

        private void AddGestureRecognizers()
        {
            lblPhoneY.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { PhoneCall(lblPhoneY.Text); }) });
            lblPhoneM.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { PhoneCall(lblPhoneM.Text); }) });
            lblWS.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => { Device.OpenUri(new Uri(lblWS.Text)); }) });          
        }
               

        private async void PhoneCall(string ph)
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
                if (status != PermissionStatus.Granted)
                {
                    // If the result has no phone entry, status keeps the value from the check.
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Phone });
                    if (results.ContainsKey(Permission.Phone))
                        status = results[Permission.Phone];
                }
                // An Unknown status shows no alert, while any other status that is not granted
                // does.
                if (status == PermissionStatus.Granted)
                {
                    var dialer = DependencyService.Get<IDialer>();
                    if (dialer != null)
                    {
                        // Keeps only digits, so "+1 (555) 010-2030" becomes "15550102030".
                        var phcall = Regex.Replace(ph, "[^0-9]", "");
                        await dialer.DialAsync(phcall);
                    }

                }

                else if (status != PermissionStatus.Unknown)
                    await DisplayAlert("Permission Denied", "Cannot call this number, try again.", "OK");
            }
            catch (Exception)
            {
           
            }
          

        }
    }
}
