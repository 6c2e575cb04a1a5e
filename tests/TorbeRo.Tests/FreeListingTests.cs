/*
 * Drives the free-listing form from Home. OpenForm presses the Home button, Pick chooses from the
 * popup lists, and FillIn fills every field the send checks. One test sends a complete form and
 * expects the thank-you alert and a return to Home. The other checks the required labels, the
 * 255-character cap and the email colour, and that a bad contact email blocks sending.
 */
using System.Linq;
using System.Threading.Tasks;
using TorbeRo.View;
using Xamarin.Forms;
using Xunit;

namespace TorbeRo.Tests
{
    // The free-listing form opened from Home.
    public class FreeListingTests : PhoneTest
    {
        async Task<BusinessInfo> OpenForm()
        {
            await StartApp();
            var button = Shown<MyHome>().FindByName<Button>("btnFreeListing");
            // Asserting visibility first makes a hidden button fail here, rather than as a click
            // that does nothing.
            Assert.True(button.IsVisible);
            button.SendClicked();
            return await WaitFor<BusinessInfo>();
        }

        /// <summary>
        /// Tapping the form's label opens list page T, and row is zero-based. Waiting for
        /// Shown&lt;T&gt; to be null confirms the selection closed the popup and returned to the
        /// form.
        /// </summary>
        async Task Pick<T>(BusinessInfo form, string label, string list, int row) where T : Page
        {
            Tap(form, label);
            var rows = (await WaitFor<T>()).FindByName<ListView>(list);
            await Until(() => rows.TemplatedItems.Count > row);
            rows.SelectedItem = rows.TemplatedItems[row].BindingContext;
            await Until(() => Shown<T>() == null);
        }

        async Task FillIn(BusinessInfo form, string contactEmail)
        {
            form.FindByName<Entry>("BizName").Text = "Mya Tea Shop";
            form.FindByName<Entry>("BizPhNo").Text = "09-111222333";
            form.FindByName<Entry>("BizAdd").Text = "No. 1, Bo Aung Kyaw Street";
            form.FindByName<Entry>("ContName").Text = "Daw Mya";
            form.FindByName<Entry>("ContPhNo").Text = "09-444555666";
            form.FindByName<Entry>("ContEmail").Text = contactEmail;
            // Rows 1, 1 and 3 yield Yangon Region, Kamayut and Hotels, as the send test asserts.
            await Pick<DivisionList>(form, "divEntry", "divisionList", 1);
            await Pick<TownshipsList>(form, "tspEntry", "townshipList", 1);
            await Pick<CategoriesList>(form, "catEntry", "categoryList", 3);
        }

        [Fact]
        public Task Send_posts_the_listing_thanks_and_opens_Home() => OnPhone(async () =>
        {
            var form = await OpenForm();
            await FillIn(form, "mya@tea.example");
            Assert.Equal(new[] { "Yangon Region", "Kamayut", "Hotels" }, new[] { "divEntry", "tspEntry", "catEntry" }.Select(n => form.FindByName<Label>(n).Text));

            form.FindByName<Button>("btnSend").SendClicked();

            // The thank-you alert is titled with the app's name.
            await Until(() => Alerts().Contains("TorbeRo"));
            await Until(() => Shown<MyHome>() != null && Shown<BusinessInfo>() == null);
        });

        [Fact]
        public Task Missing_fields_and_a_bad_contact_email_show_their_labels_and_send_nothing() => OnPhone(async () =>
        {
            var form = await OpenForm();
            // Sending the empty form shows the six required labels. The business email has its own
            // label and is not among them.
            form.FindByName<Button>("btnSend").SendClicked();
            var required = new[] { "lblBizName", "lblBizAdd", "lblBizTsp", "lblBizCat", "lblContName", "lblContPhNo" };
            Assert.All(required, name => Assert.True(form.FindByName<Label>(name).IsVisible, name));

            var name = form.FindByName<Entry>("BizName");
            // Setting 300 characters leaves 255, so the entry caps the length as the text is set.
            name.Text = new string('x', 300);
            Assert.Equal(255, name.Text.Length);
            var email = form.FindByName<Entry>("BizEmail");
            email.Text = "tea.example";
            // An email such as "tea.example" turns the text red and shows its label at once,
            // before any send.
            Assert.Equal(Color.Red, email.TextColor);
            Assert.True(form.FindByName<Label>("lblBizEmail").IsVisible);

            // FillIn refills every required field but with a contact email that has no @. The
            // required labels clear and only lblContEmail remains.
            await FillIn(form, "mya at tea");
            form.FindByName<Button>("btnSend").SendClicked();
            Assert.All(required, n => Assert.False(form.FindByName<Label>(n).IsVisible, n));
            Assert.True(form.FindByName<Label>("lblContEmail").IsVisible);
            // The half-second wait gives a send time to raise an alert. None may appear, and the
            // form stays shown.
            await Task.Delay(500);
            Assert.Empty(Alerts());
            Assert.Same(form, Shown<BusinessInfo>());
        });
    }
}
