using Xamarin.Forms;

namespace BrareRix.Behavior
{
    /// <summary>
    /// Attached Behavior to entry for maximum length
    /// </summary>
    public class EntryLengthValidatorBehavior : Xamarin.Forms.Behavior<Entry>
    {
        /// <summary>
        /// Max Length
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// Attached Behavior
        /// </summary>
        /// <param name="bindable"></param>
        protected override void OnAttachedTo(Entry bindable)
        {
            // Subscribe after base setup. The handler below runs for every edit on this entry.
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnEntryTextChanged;
        }

        /// <summary>
        /// Detached Behavior
        /// </summary>
        /// <param name="bindable"></param>
        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);
            // Unsubscribe so the entry no longer calls into this behavior after it is removed.
            bindable.TextChanged -= OnEntryTextChanged;
        }


        /// <summary>
        /// On Text Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnEntryTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = ((Entry)sender);
            if (entry.Text?.Length > this.MaxLength)
            {
                // Only one character is dropped per event. Setting Text below raises TextChanged
                // again, so text over the limit by several characters is trimmed one step at a
                // time until it fits.
                var adjustedText = entry.Text; adjustedText = adjustedText.Remove(adjustedText.Length - 1);
                entry.Text = adjustedText;
            }
        }
    }
}
