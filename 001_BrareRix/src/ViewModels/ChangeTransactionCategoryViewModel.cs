/*
 * Lets the user pick a new category for one bank transaction and sends the change through the
 * Yodlee repository. Prepare receives the transaction item and sets its value text and colour.
 * Initialize then loads every category, hands the sorted names to the view's picker and preselects
 * the transaction's current category. Save looks up the id of the category named in the picker and
 * sends the update. Save, Close and Back all finish through Return, which closes the page with a
 * ChangeTransactionResult carrying the action and the picker's category name.
 */
using System;
using System.Threading.Tasks;
using BrareRix.CommandResults.Yodlee;
using BrareRix.Commands;
using MvvmCross.Core.ViewModels;
using BrareRix.Helper;
using BrareRix.Infrastructure;
using BrareRix.Repositories;
using BrareRix.ViewModels.Base;
using BrareRix.ViewModels.Data.Items;
using MvvmCross.Core.Navigation;
using BrareRix.Services;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace BrareRix.ViewModels
{
    /// <summary>
    /// Result handed back to the page that opened this one. Category holds the picker's value at
    /// close time, even when Action is Cancel.
    /// </summary>
    public class ChangeTransactionResult 
    {
        public ChangeTransactionAction Action { get; set; }
        public string Category { get; set; }
    }

    /// <summary>
    /// Takes a TransactionItemViewModel as its navigation parameter and returns a
    /// ChangeTransactionResult when it closes.
    /// </summary>
    public class ChangeTransactionCategoryViewModel : BaseWithReturnObjectViewModel<TransactionItemViewModel, ChangeTransactionResult>
    {
        readonly IYodleeRepository YodleeRepository;
        /// <summary>
        /// Set from outside this class. The picker calls go through null-conditional access, so
        /// without a view nothing is shown and no category names are loaded into a picker.
        /// </summary>
        public IChangeTransactionCategoryView View { get; set; }

        TransactionItemViewModel transactionItem;
        /// <summary>
        /// Filled by LoadData and used by Save to turn the chosen category name back into its id.
        /// </summary>
        List<YodleeCategory> transactionCategories;

        string mCurrentTransactionValue;
        public string CurrentTransactionValue
        {
            get => mCurrentTransactionValue;
            set => SetProperty(ref mCurrentTransactionValue, value);
        }

        string mCurrentTransaction;
        public string CurrentTransaction
        {
            get => mCurrentTransaction;
            set => SetProperty(ref mCurrentTransaction, value);
        }

        /// <summary>
        /// Each new instance starts mCurrentTransactionCategory from this static value. In this
        /// class the static is only written by Close, which sets it to string.Empty.
        /// </summary>
        static string currentTransactionCategory;
        string mCurrentTransactionCategory = currentTransactionCategory;

        string mCurrentTransactionCategoryOnPicker;
        /// <summary>
        /// Holds the name currently selected in the picker and can differ from
        /// CurrentTransactionCategory once the user picks another entry. Save and Return read this
        /// value.
        /// </summary>
        public string CurrentTransactionCategoryOnPicker
        {
            get => mCurrentTransactionCategoryOnPicker;
            set => SetProperty(ref mCurrentTransactionCategoryOnPicker, value);
        }

        public string CurrentTransactionCategory
        {
            get => mCurrentTransactionCategory;
            set
            {
                // The setter copies the new value into CurrentTransactionCategoryOnPicker, so
                // setting the current category also moves the picker to it.
                SetProperty(ref mCurrentTransactionCategory, value);
                CurrentTransactionCategoryOnPicker = value;
            }
        }

        /// <summary>
        /// Starts with the colour used for non-positive amounts; Prepare switches to the other
        /// colour when the transaction is positive.
        /// </summary>
        Xamarin.Forms.Color mCurrentTransactionValueColor = Xamarin.Forms.Color.FromHex("#F6416C");
        public Xamarin.Forms.Color CurrentTransactionValueColor
        {
            get => mCurrentTransactionValueColor;
            set => SetProperty(ref mCurrentTransactionValueColor, value);
        }

        public ChangeTransactionCategoryViewModel(
            IMvxNavigationService navigationService,
            IDialogService dialogService,
            IYodleeRepository yodleeRepository) : base(navigationService, dialogService)
        {
            YodleeRepository = yodleeRepository;
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override void Prepare(TransactionItemViewModel parameter)
        {
            // A null parameter leaves transactionItem unset, and LoadData and Save both read its
            // fields.
            if (parameter != null)
            {
                transactionItem = parameter;
                // The value text is the currency symbol followed by the short form of the amount,
                // both produced by helper extensions.
                CurrentTransactionValue = transactionItem.Currency.GetCurrencySymbol() + transactionItem.Value.ToShortString();
                CurrentTransactionValueColor = parameter.IsPositive ? Xamarin.Forms.Color.FromHex("#00B8A9") : Xamarin.Forms.Color.FromHex("#F6416C");
            }
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // Awaited after base.Initialize, so the categories are in place when initialisation
            // completes.
            await LoadData();
        }

        public IMvxAsyncCommand SaveCommand
        {
            get
            { 
                return new MvxAsyncCommand(Save);
            }
        }

        async Task Save()
        {
            try 
            {
                ShowLoading();
                // The category id is found by matching the picker's name exactly against the
                // loaded categories. The category source and container are copied unchanged from
                // the transaction.
                var request = new UpdateTransactionCommand
                {
                    UserId = AppSettings.GetUserInfo().UserId,
                    TransactionId = transactionItem.TransactionId,
                    transaction = new UpdateTransactionModel
                    {
                        categoryId = transactionCategories.FirstOrDefault(t => t.Category.Equals(CurrentTransactionCategoryOnPicker)).Id,
                        categorySource = transactionItem.CategorySource,
				        container = transactionItem.Container
                    }
                };

                var response = await YodleeRepository.UpdateTransaction(request);
                if (!response.IsSuccess)
                {
                    // A failed response is rethrown with its errors joined into one message, so it
                    // goes through the generic handler below: reported to App Center Crashes and
                    // shown as the generic alert.
                    throw new Exception(response.Errors.ReturnAsString());
                }
                await DisplayAlert(App.AppName, "Transaction category changed successfully", "Close");
                // The page closes with Save only after the success alert is dismissed; on any
                // error it stays open.
                await Return(ChangeTransactionAction.Save);
            }
            catch (NoInternetException e)
            {
                await DisplayAlert("", e.Message, "Close");
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
            }
        }

        public IMvxAsyncCommand ClosePageCommand
        {
            get
            { 
                return new MvxAsyncCommand(Close);
            }
        }

        async Task Close()
        {
            try
            { 
                await Return(ChangeTransactionAction.Cancel);
            }
            catch(NoInternetException e)
            {
                await DisplayAlert("", e.Message, "Close");
            }
            catch(Exception e)
            {
                Crashes.TrackError(e);
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }
            finally
            {
                // Runs whether or not closing succeeded, so later instances start with an empty
                // current category.
                currentTransactionCategory = string.Empty;
                HideLoading();
            }
        }

        public IMvxCommand ShowPickerCommand
        {
            get
            { 
                return new MvxCommand(ShowPicker);
            }
        }

        void ShowPicker()
        {
            View?.ShowPicker();
        }

        async Task Return(ChangeTransactionAction action)
        {
            // Every exit path goes through here, so the caller always receives the picker's
            // category alongside the action.
            await NavigationService.Close(this, new ChangeTransactionResult { Action = action, Category = CurrentTransactionCategoryOnPicker});
        }

        public IMvxAsyncCommand BackCommand
        {
            get
            { 
                return new MvxAsyncCommand(Back);
            }
        }

        async Task Back()
        { 
            // Unlike Close, this leaves the static category value as it is.
            await Return(ChangeTransactionAction.Cancel);
        }

        async Task LoadData()
        {
            try
            {
                ShowLoading();
                var response = await YodleeRepository.GetCategories();
                if (response.IsSuccess)
                {
                    transactionCategories = response.TransactionCategory;
                    // The view gets the category names in alphabetical order, while
                    // transactionCategories keeps the order the server returned.
                    View?.LoadCategories(transactionCategories.Select(c => c.Category).OrderBy(cw => cw).ToList());
                    // The current category is found by the transaction's CategoryId. Setting it
                    // also sets the picker through the property setter.
                    CurrentTransactionCategory = transactionCategories.FirstOrDefault(c => c.Id == transactionItem.CategoryId).Category;
                    CurrentTransactionCategoryOnPicker = CurrentTransactionCategory;
                    CurrentTransaction = transactionItem.Label;
                }
            }
            catch (NoInternetException e)
            {
                await DisplayAlert("", e.Message, "Close");
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                await DisplayAlert("", "Could not process your request at the moment", "Close");
            }
            finally
            {
                HideLoading();
            }
        }
    }
}
