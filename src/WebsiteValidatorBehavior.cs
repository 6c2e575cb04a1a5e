using System;
using Xamarin.Forms;

namespace TorbeRo
{
    /// <summary>
    /// Shows an Entry's text in red while it is not a web address (with or without http:// or
    /// https://); an empty Entry is left unmarked.
    /// </summary>
    public class WebsiteValidatorBehavior : Behavior<Entry>
    {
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
            ((Entry)sender).TextColor = IsWebAddress(e.NewTextValue) ? Color.Default : Color.Red;
        }

        static bool IsWebAddress(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }
            string url = text.Contains("://") ? text : "http://" + text;
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                && uri.Host.Contains(".");
        }
    }
}
