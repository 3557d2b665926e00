/*
 * Keeps Android widget, collection-change, command, console and MvvmCross members referenced, so
 * the Xamarin.Android linker does not strip them when they are reached only by reflection, for
 * example through data binding. Each Include overload subscribes to an event or reads and writes a
 * property of its parameter. Only the references matter, not the work done inside the handlers.
 */
using Android.Runtime;
using Android.Text;
using Java.Lang;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.Navigation;
using MvvmCross.Platform.IoC;
using System;

namespace BrareRix.Droid
{
    /// <summary>
    /// Preserve with AllMembers keeps every Include overload in the build, and through them, the
    /// members they touch.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class LinkerPleaseInclude
    {
        /// <summary>
        /// Appending an empty string reads and writes Text, so both accessors and the Click event
        /// stay linked.
        /// </summary>
        public void Include(Android.Widget.Button button)
        {
            button.Click += (s, e) => button.Text = button.Text + "";
        }

        public void Include(Android.Widget.CheckBox checkBox)
        {
            checkBox.CheckedChange +=
                (sender, args) => checkBox.Checked = !checkBox.Checked;
        }

        public void Include(Android.Widget.Switch @switch)
        {
            @switch.CheckedChange +=
                (sender, args) => @switch.Checked = !@switch.Checked;
        }

        /// <summary>
        /// Hint is touched outside the handler, so its getter and setter are kept even if
        /// AfterTextChanged never fires.
        /// </summary>
        public void Include(Android.Widget.TextView text)
        {
            text.AfterTextChanged +=
                (sender, args) => text.Text = text.Text + "";
            text.Hint = text.Hint + "";
        }

        public void Include(Android.Widget.CheckedTextView text)
        {
            text.AfterTextChanged +=
                (sender, args) => text.Text = text.Text + "";
            text.Hint = text.Hint + "";
        }

        public void Include(Android.Widget.CompoundButton cb)
        {
            cb.CheckedChange +=
                (sender, args) => cb.Checked = !cb.Checked;
        }

        /// <summary>
        /// Reading and writing Progress inside ProgressChanged keeps both the property accessors
        /// and the event.
        /// </summary>
        public void Include(Android.Widget.SeekBar sb)
        {
            sb.ProgressChanged +=
                (sender, args) => sb.Progress += 1;
        }

        public void Include(Android.Widget.RadioGroup radioGroup)
        {
            radioGroup.CheckedChange +=
                (sender, args) => radioGroup.Check(args.CheckedId);
        }

        public void Include(Android.Widget.RadioButton radioButton)
        {
            radioButton.CheckedChange +=
                (sender, args) => radioButton.Checked = args.IsChecked;
        }

        public void Include(Android.Widget.RatingBar ratingBar)
        {
            ratingBar.RatingBarChange +=
                (sender, args) => ratingBar.Rating = 0.0f + ratingBar.Rating;
        }

        public void Include(Android.App.Activity act)
        {
            act.Title = act.Title + "";
        }

        /// <summary>
        /// Formatting every NotifyCollectionChangedEventArgs property into a throwaway string keeps
        /// all five getters linked.
        /// </summary>
        public void Include(System.Collections.Specialized.INotifyCollectionChanged changed)
        {
            changed.CollectionChanged += (s, e) =>
            {
                var test = string.Format("{0}{1}{2}{3}{4}", e.Action, e.NewItems, e.NewStartingIndex, e.OldItems, e.OldStartingIndex);
            };
        }

        /// <summary>
        /// Calling CanExecute and Execute with null keeps both ICommand methods linked along with
        /// CanExecuteChanged.
        /// </summary>
        public void Include(System.Windows.Input.ICommand command)
        {
            command.CanExecuteChanged += (s, e) =>
            {
                if (command.CanExecute(null))
                    command.Execute(null);
            };
        }

        /// <summary>
        /// Assigning a new instance keeps the parameterless MvxPropertyInjector constructor.
        /// </summary>
        public void Include(MvxPropertyInjector injector)
        {
            injector = new MvxPropertyInjector();
        }

        public void Include(System.ComponentModel.INotifyPropertyChanged changed)
        {
            changed.PropertyChanged += (sender, e) =>
            {
                var test = e.PropertyName;
            };
        }

        /// <summary>
        /// Disposing both the passed instance and a new one keeps the parameterless constructor and
        /// Dispose.
        /// </summary>
        public void Include(MvxTaskBasedBindingContext context)
        {
            context.Dispose();

            new MvxTaskBasedBindingContext().Dispose();
        }

        /// <summary>
        /// Exists only to reference the two-argument MvxNavigationService constructor; the new
        /// object is assigned to the parameter and dropped.
        /// </summary>
        public void Include(MvxNavigationService service, MvvmCross.Core.ViewModels.IMvxViewModelLoader loader)
        {
            service = new MvxNavigationService(null, loader);
        }

        /// <summary>
        /// Calls Write and WriteLine and both reads and sets Console.ForegroundColor, so those
        /// Console members stay linked.
        /// </summary>
        public void Include(ConsoleColor color)
        {
            System.Console.Write("");
            System.Console.WriteLine("");
            color = Console.ForegroundColor;

            Console.ForegroundColor = ConsoleColor.Red;
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.ForegroundColor = ConsoleColor.Magenta;
            Console.ForegroundColor = ConsoleColor.White;
            Console.ForegroundColor = ConsoleColor.Gray;
            Console.ForegroundColor = ConsoleColor.DarkGray;
        }
    }
}
