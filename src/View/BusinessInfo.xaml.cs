/*
 * Collects a business's free-listing details on a form, checks them, and sends them through
 * BusinessInfoRepository. Tapping the category, division or township entry pushes a list page.
 * When this page appears again, OnAppearing copies the IDs and names held in static fields of the
 * popup model classes into its own fields and entry texts, or restores a placeholder text when an
 * ID is empty. Each TextChanged handler toggles one warning label as the user types, and Validate
 * rechecks every field at once before Send_SendButtonProcess builds a BizInfo and posts it. When a
 * positive id comes back, an alert is shown and the page is popped.
 */
using TorbeRo.Model;
using TorbeRo.Repositories;
using Plugin.Connectivity;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorbeRo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BusinessInfo : ContentPage
    {
        /// <summary>
        /// Email pattern shared by both email handlers and Validate, always applied with
        /// IgnoreCase. The local part is either quoted, or starts and ends with a letter or digit
        /// with no two dots in a row. After the "@" comes either a bracketed dotted-number address
        /// or dotted domain labels.
        /// </summary>
        const string emailRegex = @"^(?("")("".+?(?<!\\)""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
            @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$";
        const string webRegex = @"^http(s)?://([\w-]+.)+[\w-]+(/[\w- ./?%&=])?$";
        /// <summary>
        /// IDs and names copied from the popup models in OnAppearing; an empty string means nothing
        /// is chosen. Send reads them into the BizInfo, and division_selected goes to the township
        /// list page.
        /// </summary>
        string division_selected, cat_selected, township_selected, selected_cat_name, selected_tsp_name;
        CategoryRepository catRepository = new CategoryRepository();
        TownshipRepository townshipRepository = new TownshipRepository();
        /// <summary>
        /// Taps on the three picker entries open list pages instead of the keyboard; each gesture
        /// command calls the matching *_Focused method.
        /// </summary>
        public BusinessInfo()
        {
            InitializeComponent();

            Title = "Free Listing Entry";

            catEntry.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    catEntry_Focused();
                }),
            });
            divEntry.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    divEntry_Focused();
                }),
            });
            tspEntry.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    tspEntry_Focused();
                }),
            });
        }
        /// <summary>
        /// Runs on first show and again whenever a pushed list page is popped, so choices made
        /// there reach this form. For example, an empty selectedTownshipID sets township_selected
        /// and selected_tsp_name to "" and shows "All Townships", which Validate then rejects.
        /// </summary>
        protected override void OnAppearing()
        {
            if (DivisionPopupModel.selectedDivisionID != "")
            {
                division_selected = DivisionPopupModel.selectedDivisionID;
                divEntry.Text = DivisionPopupModel.selectedDivisionName;
            }
            else
            {
                division_selected = "";
                // Validate has no division check, so "All States" is accepted when sending.
                divEntry.Text = "All States";
            }
            if (TownshipPopupModel.selectedTownshipID != "")
            {
                township_selected = TownshipPopupModel.selectedTownshipID;
                selected_tsp_name = TownshipPopupModel.selectedTownshipName;
                tspEntry.Text = TownshipPopupModel.selectedTownshipName;
            }
            else
            {
                township_selected = "";
                selected_tsp_name = "";
                tspEntry.Text = "All Townships";
            }
            if (CategoryPopupModel.selectedCategoryID != "")
            {
                cat_selected = CategoryPopupModel.selectedCategoryID;
                selected_cat_name = CategoryPopupModel.selectedCategoryName;
                catEntry.Text = CategoryPopupModel.selectedCategoryName;
            }
            else
            {
                cat_selected = "";
                selected_cat_name = "";
                catEntry.Text = "All Categories";
            }
        }
        private async void BindPicker()
        {
        }
        /// <summary>
        /// Shows the required-field label while the entry is empty and hides it once any text is
        /// present; whitespace alone counts as text here.
        /// </summary>
        private void BizName_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(((Entry)sender).Text))
                lblBizName.IsVisible = true;
            else
                lblBizName.IsVisible = false;
        }
        private void BizEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Regex.IsMatch(((Entry)sender).Text, emailRegex, RegexOptions.IgnoreCase))
                lblBizEmail.IsVisible = false;
            else
                lblBizEmail.IsVisible = true;
        }
        private void BizAdd_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(((Entry)sender).Text))
                lblBizAdd.IsVisible = true;
            else
                lblBizAdd.IsVisible = false;
        }
        private void ContName_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(((Entry)sender).Text))
                lblContName.IsVisible = true;
            else
                lblContName.IsVisible = false;
        }
        private void ContPhNo_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(((Entry)sender).Text))
                lblContPhNo.IsVisible = true;
            else
                lblContPhNo.IsVisible = false;
        }
        private void ContEmail_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Regex.IsMatch(((Entry)sender).Text, emailRegex, RegexOptions.IgnoreCase))
                lblContEmail.IsVisible = false;
            else
                lblContEmail.IsVisible = true;
        }
        /// <summary>
        /// "example.com" passes; "example.com." fails because the last character may not be a dot.
        /// </summary>
        private bool IsUrlValid(string url)
        {
            // The scheme is optional (an empty one before "://" passes too); the host and the rest
            // are checked either way.
            return new Regex(@"^((http|https|ftp|)\://)?[a-zA-Z0-9\-\.]+\.[a-zA-Z](:[a-zA-Z0-9]*)?/?([a-zA-Z0-9\-\._\?\,\'/\\\+&amp;%\$#\=~])*[^\.\,\)\(\s]$", RegexOptions.IgnoreCase)
                .IsMatch(url);
        }
        /// <summary>
        /// Clearing the field changes nothing, so lblWeb keeps whatever state the last non-empty
        /// text gave it.
        /// </summary>
        private void Website_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(((Entry)sender).Text))
            {
                if (IsUrlValid(((Entry)sender).Text))
                    lblWeb.IsVisible = false;
                else
                    lblWeb.IsVisible = true;
            }
        }
        /// <summary>
        /// Nothing is sent when Validate returns false; the labels it sets show the user which
        /// fields failed.
        /// </summary>
        private async void Send_SendButtonProcess(object sender, EventArgs e)
        {
            try
            {
                if (Validate())
                {
                    // The business name is copied into all three name fields. Optional fields left
                    // empty are sent as a single space " ", as postalcode is below. Required
                    // fields reach Trim non-empty because Validate has passed.
                    var newInfo = new BizInfo
                    {
                        business_name = BizName.Text.Trim(),
                        business_name_mm = BizName.Text.Trim(),
                        business_name_mm3 = BizName.Text.Trim(),
                        emails = string.IsNullOrEmpty(BizEmail.Text) ? " " : BizEmail.Text.Trim(),
                        phones = string.IsNullOrEmpty(BizPhNo.Text) ? " " : BizPhNo.Text.Trim(),
                        website = string.IsNullOrEmpty(BizWebsite.Text) ? " " : BizWebsite.Text.Trim(),
                        address = BizAdd.Text.Trim(),
                        category_id = cat_selected,
                        category_name = selected_cat_name,
                        township_id = township_selected,
                        township = selected_tsp_name,
                        contact_person = ContName.Text.Trim(),
                        contact_phones = ContPhNo.Text.Trim(),
                        contact_email = string.IsNullOrEmpty(ContEmail.Text) ? " " : ContEmail.Text.Trim(),
                        user_platform = Device.RuntimePlatform == Device.iOS ? "iOS" : Device.RuntimePlatform == Device.Android ? "Android" : Device.RuntimePlatform == "WinPhone" ? "WinPhone" : "UWP"
                    };
                    newInfo.postalcode = " ";
                    BusinessInfoRepository newRepo = new BusinessInfoRepository();
                    var res = await newRepo.InsertFreeListing(newInfo);
                    // Only a positive id counts as success; any other id leaves the form open with
                    // no message.
                    if (res.id > 0)
                    {
                        await DisplayAlert("TorbeRo", "Your data have been sent to our server.\n We will contact back to you soon to publish your data in Myanmar Busineess Directory.", "OK");
                        goToHomePage();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        private void goToHomePage()
        {
            // Back to the home page this form was opened from, so the sent form leaves the
            // navigation stack.
            Navigation.PopAsync(true);
        }
        /// <summary>
        /// Checks every field instead of stopping at the first failure, so all warning labels are
        /// updated in one pass.
        /// </summary>
        private bool Validate()
        {
            bool isValid = true;
            if (string.IsNullOrEmpty(BizName.Text))
            {
                lblBizName.IsVisible = true;
                isValid = false;
            }
            else
                lblBizName.IsVisible = false;
            // A malformed business email shows the warning label and blocks sending, as the contact
            // email does.
            if (!string.IsNullOrEmpty(BizEmail.Text))
            {
                if (Regex.IsMatch(BizEmail.Text, emailRegex, RegexOptions.IgnoreCase))
                    lblBizEmail.IsVisible = false;
                else
                {
                    lblBizEmail.IsVisible = true;
                    isValid = false;
                }
            }
            // An invalid website only shows lblWeb; isValid is left unchanged, so it does not
            // block sending.
            if (!string.IsNullOrEmpty(BizWebsite.Text))
            {
                if (IsUrlValid(BizWebsite.Text))
                    lblWeb.IsVisible = false;
                else
                    lblWeb.IsVisible = true;
            }
            if (string.IsNullOrEmpty(BizAdd.Text))
            {
                lblBizAdd.IsVisible = true;
                isValid = false;
            }
            else
                lblBizAdd.IsVisible = false;
            // The category counts as unchosen while the entry still shows a placeholder, either
            // the English text set by OnAppearing or the second string listed here. The township
            // check below works the same way.
            if (catEntry.Text == "All Categories" || catEntry.Text == "လုပ်ငန်း အမျိုးအစား အားလုံး")
            {
                lblBizCat.IsVisible = true;
                isValid = false;
            }
            else
                lblBizCat.IsVisible = false;
            if (tspEntry.Text == "All Townships" || tspEntry.Text == "မြို့နယ် အားလုံး")
            {
                lblBizTsp.IsVisible = true;
                isValid = false;
            }
            else
                lblBizTsp.IsVisible = false;
            if (string.IsNullOrEmpty(ContName.Text))
            {
                lblContName.IsVisible = true;
                isValid = false;
            }
            else
                lblContName.IsVisible = false;
            if (string.IsNullOrEmpty(ContPhNo.Text))
            {
                lblContPhNo.IsVisible = true;
                isValid = false;
            }
            else
                lblContPhNo.IsVisible = false;
            // An invalid contact email blocks sending too.
            if (!string.IsNullOrEmpty(ContEmail.Text))
            {
                if (Regex.IsMatch(ContEmail.Text, emailRegex, RegexOptions.IgnoreCase))
                    lblContEmail.IsVisible = false;
                else
                {
                    lblContEmail.IsVisible = true;
                    isValid = false;
                }
            }
            // Being offline only shows lblMsg; isValid is not changed here, so this check alone
            // does not stop the send.
            if (!CrossConnectivity.Current.IsConnected)
            {
                lblMsg.Text = "No Internet Connection Available!";
                lblMsg.IsVisible = true;
            }
            return isValid;
        }
        /// <summary>
        /// The push is not awaited. OnAppearing reads the popup model fields when this page is
        /// shown again.
        /// </summary>
        private void catEntry_Focused()
        {
            CategoriesList categoriesList = new CategoriesList();
            Navigation.PushAsync(categoriesList);
        }
        private void divEntry_Focused()
        {
            DivisionList divList = new DivisionList();
            Navigation.PushAsync(divList);
        }
        /// <summary>
        /// Passes the current division ID to the township list page, or "" when no division is
        /// chosen.
        /// </summary>
        private void tspEntry_Focused()
        {
            TownshipsList tspList = new TownshipsList(division_selected);
            Navigation.PushAsync(tspList);
        }
    }
}
