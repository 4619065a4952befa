/*
 * Tells a BaseViewModel when its fragment is shown or hidden, calling OnViewShow after the base
 * OnResume and OnViewHide after the base OnPause; view models of other types are not notified.
 */
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;
using Plugin.Permissions;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    public abstract class BaseFragment : MvxFragment
    {
        public override void OnPause()
        {
            base.OnPause();
            if (ViewModel is BaseViewModel baseViewModel)
            {
                baseViewModel.OnViewHide();
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            if (ViewModel is BaseViewModel baseViewModel)
            {
                baseViewModel.OnViewShow();
            }
        }
    }
}
