using System;
using Xamarin.Forms;

namespace BrareRix.Behavior
{

    /// <summary>
    /// Range Number Validator
    /// </summary>
    public class RangeNumberValidatorBehavior : Xamarin.Forms.Behavior<Entry>
    {

        #region Public Operation
        /// <summary>
        /// Is Valid
        /// </summary>
        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        /// <summary>
        /// Valided Already ?
        /// </summary>
        public bool IsValidated
        {
            get { return (bool)GetValue(IsValidatedProperty); }
            private set { this.SetValue(IsValidatedPropertyKey, value); }
        }


        /// <summary>
        /// Maximum Val
        /// </summary>
        public int Max
        {
            get { return (int)GetValue(MaxProperty); }
            set { SetValue(MaxProperty, value); }
        }

        /// <summary>
        /// Minimum Val
        /// </summary>
        public int? Min
        {
            get { return (int?)GetValue(MinProperty); }
            set { SetValue(MinProperty, value); }
        }
        #endregion

        #region Attach & Detach
        /// <summary>
        /// On Attach To
        /// </summary>
        /// <param name="bindable">Entry</param>
        protected override void OnAttachedTo(Entry bindable)
        {
            bindable.TextChanged += bindable_TextChanged;
            bindable.Focused += Entry_Focused;
            bindable.Unfocused += Bindable_Unfocused;
        }

        /// <summary>
        /// Entry Focused
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Entry_Focused(object sender, FocusEventArgs e)
        {
            IsValidated = true;
            if (!e.IsFocused)
                IsValid = !string.IsNullOrWhiteSpace(((Entry)sender).Text);
        }

        /// <summary>
        /// Unfocused
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Bindable_Unfocused(object sender, FocusEventArgs e)
        {
            // On leaving the field IsValidated copies IsValid, so it ends up false only after an
            // invalid entry loses focus.
            IsValidated = IsValid;
        }

        /// <summary>
        /// On Text Change
        /// </summary>
        /// <param name="sender">Entry</param>
        /// <param name="e">Text Changed Event Arg</param>
        void bindable_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsValidated = true;
            // Blank text returns here and leaves IsValid as it was.
            if (string.IsNullOrEmpty(e.NewTextValue) || string.IsNullOrWhiteSpace(e.NewTextValue))
                return;

            // If parsing fails, current stays 0. Non-numeric text is then judged as 0 and passes
            // only when Min <= 0.
            var current = 0d; double.TryParse(e.NewTextValue, out current);

            // Over-range input is replaced by Max. Setting Text raises TextChanged again, which
            // validates the new value.
            if (current > Max)
            {
                ((Entry)sender).Text = Max.ToString();
                return;
            }

            // Both bounds are inclusive, for example Min 1 and Max 10 accept 1 and 10. When Min is
            // null only Max bounds the value.
            if (current <= Max && (Min == null || current >= Min))
            {
                IsValid = true;
                return;
            }
            IsValid = false;
        }

        /// <summary>
        /// On Detach
        /// </summary>
        /// <param name="bindable">Entry</param>
        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= bindable_TextChanged;
            bindable.Focused -= Entry_Focused;
            bindable.Unfocused -= Bindable_Unfocused;
        }
        #endregion

        #region Bindable Properties
        /// <summary>
        /// Only this class holds the key, so outside code can read IsValid but not set it. The
        /// default of true makes a new entry read as valid before anything is typed.
        /// </summary>
        static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(RangeNumberValidatorBehavior), true);

        /// <summary>
        /// Is Valid Field
        /// </summary>
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        static readonly BindablePropertyKey IsValidatedPropertyKey = BindableProperty.CreateReadOnly("IsValidated", typeof(bool), typeof(RangeNumberValidatorBehavior), true);

        /// <summary>
        /// Is Valided Field
        /// </summary>
        public static readonly BindableProperty IsValidatedProperty = IsValidatedPropertyKey.BindableProperty;

        /// <summary>
        /// Max Field
        /// </summary>
        public static readonly BindableProperty MaxProperty = BindableProperty.Create("Max", typeof(int), typeof(RangeNumberValidatorBehavior), 0);


        /// <summary>
        /// Min Field
        /// </summary>
        public static readonly BindableProperty MinProperty = BindableProperty.Create("Min", typeof(int?), typeof(RangeNumberValidatorBehavior), null);


        #endregion
    }
}
