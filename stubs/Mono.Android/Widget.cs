// Stand-in for Mono.Android's Android.Widget and Android.Text (not served here), a plain
// stand-in: the widgets that LinkerPleaseInclude names hold their values and raise their change
// events when a value changes. Nothing is drawn.
using System;
using Android.Content;
using Android.Views;

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        private string mText = "";

        public TextView(Context context)
            : base(context)
        {
        }

        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;

        public string Text
        {
            get => mText;
            // Setting the same text, with null counted as empty, raises no AfterTextChanged in
            // this stub, unlike Android, whose setText notifies text watchers on every call.
            set
            {
                if (mText != (value ?? ""))
                {
                    mText = value ?? "";
                    AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs());
                }
            }
        }

        public string Hint { get; set; }
    }

    public class CheckedTextView : TextView
    {
        public CheckedTextView(Context context)
            : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context)
            : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool mChecked;

        public CompoundButton(Context context)
            : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => mChecked;
            set
            {
                if (mChecked != value)
                {
                    mChecked = value;
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                }
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context)
            : base(context)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context)
            : base(context)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context)
            : base(context)
        {
        }
    }

    public class RadioGroup : View
    {
        public RadioGroup(Context context)
            : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>-1 when no button is checked.</summary>
        public int CheckedRadioButtonId { get; private set; } = -1;

        /// <summary>
        /// Only the id is stored and reported here, whereas Android's check also checks the child
        /// RadioButton with that id and unchecks the previous one.
        /// </summary>
        public void Check(int id)
        {
            if (CheckedRadioButtonId != id)
            {
                CheckedRadioButtonId = id;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));
            }
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId)
            {
                CheckedId = checkedId;
            }

            public int CheckedId { get; }
        }
    }

    public class SeekBar : View
    {
        private int mProgress;

        public SeekBar(Context context)
            : base(context)
        {
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        /// <summary>
        /// Lowering Max leaves Progress above it in this stub, unlike Android, where setMax pulls
        /// the progress down to the new maximum.
        /// </summary>
        public int Max { get; set; } = 100;

        /// <summary>Kept within 0..Max.</summary>
        public int Progress
        {
            get => mProgress;
            set
            {
                var progress = Math.Max(0, Math.Min(Max, value));
                if (mProgress != progress)
                {
                    mProgress = progress;
                    ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress));
                }
            }
        }

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(int progress)
            {
                Progress = progress;
            }

            public int Progress { get; }
        }
    }

    public class RatingBar : View
    {
        private float mRating;

        public RatingBar(Context context)
            : base(context)
        {
        }

        public event EventHandler<RatingBarChangeEventArgs> RatingBarChange;

        public int NumStars { get; set; } = 5;

        /// <summary>Kept within 0..NumStars.</summary>
        public float Rating
        {
            get => mRating;
            set
            {
                var rating = Math.Max(0, Math.Min(NumStars, value));
                if (mRating != rating)
                {
                    mRating = rating;
                    RatingBarChange?.Invoke(this, new RatingBarChangeEventArgs(rating));
                }
            }
        }

        public class RatingBarChangeEventArgs : EventArgs
        {
            public RatingBarChangeEventArgs(float rating)
            {
                Rating = rating;
            }

            public float Rating { get; }
        }
    }
}
