/*
 * Holds one category's id and name, with an IsActive flag that notifies bindings when it changes.
 */
using MvvmCross.Core.ViewModels;
namespace BrareRix.ViewModels.Data.Items
{
    public class CategoryItemViewModel : MvxViewModel
    {
        public int Id { get; set; }
        public string Category { get; set; }
        private bool mIsActive;

        public bool IsActive
        {
            get => mIsActive;
            set => SetProperty(ref mIsActive, value);
        }
    }
}
