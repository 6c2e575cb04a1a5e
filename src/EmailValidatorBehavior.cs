using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace TorbeRo
{
    /// <summary>
    /// Shows an Entry's text in red while it is not an e-mail address; an empty Entry is left
    /// unmarked.
    /// </summary>
    public class EmailValidatorBehavior : Behavior<Entry>
    {
        const string emailRegex = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            bool isValid = string.IsNullOrEmpty(e.NewTextValue) || Regex.IsMatch(e.NewTextValue, emailRegex);
            ((Entry)sender).TextColor = isValid ? Color.Default : Color.Red;
        }
    }
}
