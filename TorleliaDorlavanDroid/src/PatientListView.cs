/*
 * Patient list fragment with a search box and a filter action in its options menu. Search text
 * goes to the view model's Filter as it changes and on submit, the filter item opens the view
 * model's filter view, and submit and filter both log an analytics event; the list is refreshed
 * when the view is created.
 */
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Android.Runtime.Register("torlelia.dorlavan.droid.fragments.PatientListView")]
    public class PatientListView : BaseContentFragment<PatientListViewModel>, SearchView.IOnQueryTextListener, IMenuItemOnMenuItemClickListener
    {
        private SearchView _searchView;
        private IMenuItem _searchMenu;
        private IMenuItem _filterMenu;

        protected override int FragmentId => Resource.Layout.fragment_patientlist;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Set before the base inflates the view so the fragment takes part in options menu
            // creation and OnCreateOptionsMenu is called.
            HasOptionsMenu = true;
        
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            ViewModel.RefreshCommand.Execute();

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);
            inflater.Inflate(Resource.Menu.patientlist_menu, menu);
            _searchMenu = menu.FindItem(Resource.Id.action_search);
            _searchView = _searchMenu.ActionView as SearchView;
            // The search item's action view may not be a SearchView; then no search listener is
            // set.
            if (_searchView != null)
            {
                _searchView.SetOnQueryTextListener(this);
            }
            _filterMenu = menu.FindItem(Resource.Id.action_filter);
            _filterMenu.SetOnMenuItemClickListener(this);
        }

        public bool OnQueryTextChange(string query)
        {
            // A null query becomes an empty string, so typing never sets Filter to null.
            if (string.IsNullOrEmpty(query))
            {
                ViewModel.Filter = string.Empty;
            }
            else
            {
                ViewModel.Filter = query;
            }
            
            // Returning false leaves the SearchView free to do its default handling.
            return false;
        }

        public bool OnQueryTextSubmit(string query)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Event_PatientList_Search");
            ViewModel.Filter = query;
            return false;
        }

        public bool OnMenuItemClick(IMenuItem item)
        {
            if (item == _filterMenu)
            {
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Event_PatientList_ShowFilter");
                ViewModel.ShowFilterView();
            }
            return false;
        }
    }
}
