/*
 * Turns four tappable layouts into phone calls. Three taps go through CallPhone, which checks or
 * requests the phone permission, asks the user to confirm, strips non-digits and dials through the
 * IDialer dependency service. The fourth goes through PhoneCall, which dials its number as given,
 * with no confirmation step.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TorbeRo.Contracts;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorbeRo.View
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class Emergency : ContentPage
  {			
    public Emergency ()
    {
      InitializeComponent ();
      // Must run after InitializeComponent, because slPS, slFS, slAmb and slEUN are only set once
      // the XAML has loaded.
      BindEmergency ();
    }

    public void BindEmergency () 
    {
      var pstap = new TapGestureRecognizer();
      pstap.Tapped += (sender, e) => {				
        CallPhone("199","Police Station");
      };
      slPS.GestureRecognizers.Add(pstap);

      var fstap = new TapGestureRecognizer();
      fstap.Tapped += (sender, e) => {				
        CallPhone("191","Fire Station");
      };
      slFS.GestureRecognizers.Add(fstap);

      var ambtap = new TapGestureRecognizer();
      ambtap.Tapped += (sender, e) => {				
        CallPhone("192","Ambulance");
      };
      slAmb.GestureRecognizers.Add(ambtap);

      var eoutap = new TapGestureRecognizer();
      eoutap.Tapped += (sender, e) => {				
        // This tap goes through PhoneCall, so the user gets no confirmation and the number is not
        // filtered.
        PhoneCall("015550100");
      };
      slEUN.GestureRecognizers.Add(eoutap);
    }

    public async void CallPhone(string phoneNo,string Name){
      // Exceptions are caught and discarded here, so a failed permission request or dial ends the
      // tap silently.
      try{
        var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);

        // The user is prompted only when permission is not already granted. If the results lack a
        // Phone entry, status keeps its checked value.
        if (status != PermissionStatus.Granted)
        {
          var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Phone);

          if (results.ContainsKey(Permission.Phone))
          {
            status = results[Permission.Phone];
          }
        }
        // A status of Unknown ends with no message, while any other non-granted status shows the
        // denial alert.
        if (status == PermissionStatus.Granted)
        {
          bool answer = await DisplayAlert("Question?", "Are you sure want to call this "+Name+" phone!", "Yes", "No");
          if (answer==true) {
            var dialer = DependencyService.Get<IDialer>();
            // If the platform registers no IDialer, the confirmed tap does nothing.
            if (dialer != null)
            {
              // Removes every non-digit character, so "(199)" becomes "199".
              var num = Regex.Replace(phoneNo, "[^0-9]", "");
              await dialer.DialAsync(num);
            }
          }
        }
        else
        if (status != PermissionStatus.Unknown)
        {
          await DisplayAlert("Permission Denied", "Cannot call this number, try again.", "OK");
        }

      }catch(Exception){
      }

    }

    public async void PhoneCall(string ph){
      try{
        var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);

        if (status != PermissionStatus.Granted)
        {
          var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Phone);

          if (results.ContainsKey(Permission.Phone))
          {
            status = results[Permission.Phone];
          }
        }
        if (status == PermissionStatus.Granted)
        {
          var dialer = DependencyService.Get<IDialer>();
          if (dialer != null)
          {
            await dialer.DialAsync(ph);
          }
        }
        else
        if (status != PermissionStatus.Unknown)
        {
          await DisplayAlert("Permission Denied", "Cannot call this number, try again.", "OK");
        }

      }catch(Exception){
      }

    }

    /// <summary>
    /// Resolves to true when the user taps "Yes".
    /// </summary>
    public async Task<bool> OnAlertYesNoClicked()
    {
      return await DisplayAlert("Question?", "Are you sure to call this phone!", "Yes", "No");
    }
  }
}
