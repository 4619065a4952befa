/*
 * Patient picker with a search box in the toolbar. The list is refreshed when the activity is
 * created. Submitting a query sets the view model's Filter and clearing the search text resets it,
 * while typing alone does not filter.
 */
using System;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Microsoft.AppCenter.Analytics;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class SelectPatientView : BaseActivity<SelectPatientViewModel>, SearchView.IOnQueryTextListener
    {
        private SearchView _searchView;
        private IMenuItem _searchMenu;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.SelectPatientView);

            InitToolbar();
            InitView();
        }

        public void InitView()
        {
            ViewModel.RefreshCommand.Execute();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.search_menu, menu);

            _searchMenu = menu.FindItem(Resource.Id.search);
            // The cast gives null if the item's action view is not this SearchView type, in which
            // case search gets no listener.
            _searchView = _searchMenu.ActionView as SearchView;
            if (_searchView != null)
            {
                _searchView.SetOnQueryTextListener(this);
            }

            return true;
        }

        public bool OnQueryTextChange(String newText)
        {
            if (string.IsNullOrEmpty(newText))
            {
                ViewModel.Filter = string.Empty;
            }

            return false;
        }

        public bool OnQueryTextSubmit(String query)
        {
            // Logs one analytics event for each submitted search.
            Analytics.TrackEvent("Event_PatientList_Search");
            ViewModel.Filter = query;
            // Returning false lets the search view also carry out its default action.
            return false;
        }
    }
}
