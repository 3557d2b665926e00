/*
 * Android view presenter that swaps the default Forms page presenter for MvxFormCustomPresenter.
 * The replacement is built on the first read of FormsPagePresenter and then registered as an Mvx
 * singleton, so later resolutions get that same instance.
 */
using System.Collections.Generic;
using System.Reflection;
using MvvmCross.Forms.Platform;
using MvvmCross.Forms.Views;
using MvvmCross.Platform;
using Plugin.InAppBilling;
using BrareRix.Presenter;

namespace BrareRix.Droid.Presenter
{
    public class MvxCustomAndroidPresenter : MvvmCross.Forms.Droid.Views.MvxFormsAndroidViewPresenter
    {
        private IMvxFormsPagePresenter mFormsPagePresenter;

        public MvxCustomAndroidPresenter(IEnumerable<Assembly> androidViewAssemblies, MvxFormsApplication formsApplication) : base(androidViewAssemblies, formsApplication)
        {

        }
        public override IMvxFormsPagePresenter FormsPagePresenter
        {
            get
            {
                // A value set through the setter is returned as is and is not registered here.
                // Only the lazily built instance goes into Mvx.
                if (mFormsPagePresenter == null)
                {
                    mFormsPagePresenter = new MvxFormCustomPresenter(FormsApplication);
                    Mvx.RegisterSingleton(mFormsPagePresenter);
                }

                return mFormsPagePresenter;
            }
            set { mFormsPagePresenter = value; }
        }
    }

}
