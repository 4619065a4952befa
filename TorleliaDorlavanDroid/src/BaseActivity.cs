/*
 * Base for the app's MvvmCross activities: it passes permission results to both permission
 * libraries, makes an optional tools_toolbar the action bar with a back button, offers soft
 * keyboard helpers, and reports pause and resume to a BaseViewModel. Subclasses set a layout, then
 * call InitToolbar, which copies the view model's Title to the toolbar and window through
 * UpdateTitleText.
 */
using AndroidX.AppCompat.Widget;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using Xamarin.Essentials;
using Plugin.Permissions;
using Torlelia.Dorlavan.Core;
using Torlelia.Dorlavan.Droid.Views;
using Android.Views.InputMethods;
using Android.Views;
using Android.Graphics;
using AndroidX.AppCompat.App;

namespace Torlelia.Dorlavan.Droid
{
    public class BaseActivity<TViewModel> : MvxActivity <TViewModel> ,View.IOnClickListener
        where TViewModel : class, IMvxViewModel
    {
        private Toolbar _toolbar;

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // Each library completes its pending permission requests from this callback, so both
            // get the result before the base handler runs.
            Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected void InitToolbar(bool handleBackButton = true)
        {
            if (FindViewById<Toolbar>(Resource.Id.tools_toolbar) is Toolbar toolbar)
            {
                // The action bar is rebound only when a different toolbar instance is found, so
                // repeated calls keep the existing setup.
                if (_toolbar != toolbar)
                {
                    _toolbar = toolbar;
                    SetSupportActionBar(_toolbar);
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }
                if (handleBackButton)
                {
                    // The listener is this activity, whose OnClick turns a tap on the navigation
                    // icon into OnBackPressed.
                    _toolbar.SetNavigationOnClickListener(this);
                }

                if(ViewModel is BaseViewModel)
                {
                    UpdateTitleText();
                }
            }
        }

        protected void UpdateTitleText()
        {
            // The lookup only checks that the layout has a toolbar; _toolbar must already be set
            // by InitToolbar, and ViewModel must be a BaseViewModel, which InitToolbar checks
            // before calling.
            if (FindViewById<Toolbar>(Resource.Id.tools_toolbar) != null)
            {
                _toolbar.Title = (ViewModel as BaseViewModel).Title;
                Title = (ViewModel as BaseViewModel).Title;
            }
        }

        public void OnClick(View v)
        {
           OnBackPressed();
        }

        public void ShowKeyboard(View view)
        {
            view.RequestFocus();
            // "input_method" names the InputMethodManager service; focus is requested first so the
            // keyboard targets this view.
            var im = GetSystemService("input_method") as InputMethodManager;
            im.ShowSoftInput(view, ShowFlags.Forced);
            im.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
        }

        public void HideKeyboard(View view)
        {
            view.ClearFocus();
            ((InputMethodManager)GetSystemService("input_method")).HideSoftInputFromWindow(view.WindowToken, 0);
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (ViewModel is BaseViewModel baseViewModel)
            {
                baseViewModel.OnViewHide();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (ViewModel is BaseViewModel baseViewModel)
            {
                baseViewModel.OnViewShow();
            }
        }
    }
}
