/*
 * Watches an attached Entry and, whenever its text grows past the bindable MaxLength, writes back
 * the leading part; that write raises TextChanged again, but the length then fits, so it stops
 * there.
 */
using Xamarin.Forms;

namespace TorbeRo
{
    /// <summary>
    /// Cuts an Entry's text to MaxLength characters.
    /// </summary>
    public class MaxLengthValidatorBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Defaults to 0, which cuts any typed text to nothing until a length is set.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(MaxLengthValidatorBehavior), 0);

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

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
            // With MaxLength 5, "abcdef" becomes "abcde"; a null text is left alone.
            if (e.NewTextValue != null && e.NewTextValue.Length > MaxLength)
            {
                ((Entry)sender).Text = e.NewTextValue.Substring(0, MaxLength);
            }
        }
    }
}
