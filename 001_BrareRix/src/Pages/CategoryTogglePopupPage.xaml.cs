/*
 * Popup page that lists categories with switches plus an autocomplete box, serving either a
 * CashflowByCategoryViewModel or a ConfigureBudgetViewModel as its BindingContext. Picking a
 * suggestion activates the matching category. Toggling a switch on in budget mode calls
 * SelectAllCategories: with true for the Id -1 row, otherwise with false. On closing, the page
 * reloads the cashflow chart or refreshes the budget's selected-count.
 */
using Rg.Plugins.Popup.Pages;
using System.Linq;
using String = System.String;
using Task = System.Threading.Tasks.Task;
using BrareRix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrareRix.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CategoryTogglePopupPage : PopupPage

    {
        public CategoryTogglePopupPage()
        {
            InitializeComponent();
            autoComplete.SelectionChanged += AutoComplete_SelectionChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BindingContext is CashflowByCategoryViewModel viewModel)
            {
                viewModel.ReloadChartByCategory();
            }
            // Checked separately rather than with else, though a context can match only one of
            // these types.
            if (BindingContext is ConfigureBudgetViewModel configureBudgetviewModel)
            {
                configureBudgetviewModel.RefreshSelectedCategoriesCount(configureBudgetviewModel.Categories.ToList());
            }
        }

        /// <summary>
        /// A picked suggestion switches its category on, in whichever view model the popup serves.
        /// </summary>
        void AutoComplete_SelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            // When the context is neither view model, categories is null, so the lookup below
            // yields null and nothing changes.
            var categories = (BindingContext as CashflowByCategoryViewModel)?.Categories ?? (BindingContext as ConfigureBudgetViewModel)?.Categories;
            // Matches by exact category text; a non-string Value becomes null and matches only a
            // category whose name is null.
            var item = categories?.FirstOrDefault(c => c.Category == e.Value as string);
            if (item != null)
            {
                item.IsActive = true;
            }
        }

        void Handle_BindingContextChanged(object sender, System.EventArgs e)
        {
            var @switch = sender as Switch;
            if (@switch == null) return;

            // Removing before adding keeps a single Toggled handler when the same switch receives
            // a binding context more than once.
            @switch.Toggled -= Handle_Toggled;
            @switch.Toggled += Handle_Toggled;
        }

        async void Handle_Toggled(object sender, ToggledEventArgs e)
        {
            Switch toggleSwitch = (Switch)sender;
            var item = (ViewModels.Data.Items.CategoryItemViewModel)toggleSwitch.BindingContext;
            // Toggling off does nothing in either branch; only switching on reaches the view
            // model.
            if (item != null)
            {
                if (item.Id == -1)
                {
                    if (toggleSwitch.IsToggled && this.BindingContext is ConfigureBudgetViewModel configureBudgetViewModel)
                    {
                        configureBudgetViewModel.SelectAllCategories(toggleSwitch.IsToggled);
                    }
                }
                else
                {
                    if (toggleSwitch.IsToggled && this.BindingContext is ConfigureBudgetViewModel configureBudgetViewModel)
                    {
                        configureBudgetViewModel.SelectAllCategories(false);
                    }
                }
            }
        }
    }
}
