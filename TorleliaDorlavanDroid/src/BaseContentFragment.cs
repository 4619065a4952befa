/*
 * Base for drawer-hosted content fragments: it inflates the subclass's FragmentId layout with
 * bindings and, when that layout has tools_toolbar, makes it the activity's action bar and ties it
 * to the host's drawer through an MvxActionBarDrawerToggle. The toggle is kept in step with the
 * drawer on activity creation and configuration changes, and the toolbar title is refreshed from a
 * BaseViewModel on resume. The host activity must be an AppCompatActivity that implements
 * INavigationActivity.
 */
using Android.Content.Res;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.AppCompat;
using MvvmCross.ViewModels;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    public abstract class BaseContentFragment : BaseFragment
    {
        protected Toolbar _toolbar;
        private MvxActionBarDrawerToggle _drawerToggle;

        public MvxActivity ParentActivity
        {
            get
            {
                return (MvxActivity)Activity;
            }
        }

        protected BaseContentFragment()
        {
            // Keeps the fragment instance and its fields across activity re-creation such as
            // rotation, while its view is still rebuilt.
            RetainInstance = true;
        }
        protected abstract int FragmentId { get; }

        public override void OnResume()
        {
            base.OnResume();
            if (ViewModel is BaseViewModel baseViewModel && _toolbar != null)
            {
                _toolbar.Title = baseViewModel.Title;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base view is discarded; the layout is inflated through BindingInflate with no
            // parent, which applies the layout's bindings.
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(FragmentId, null);
            _toolbar = view.FindViewById<Toolbar>(Resource.Id.tools_toolbar);

            if (_toolbar != null)
            {
                ((AppCompatActivity)ParentActivity).SetSupportActionBar(_toolbar);
                ((AppCompatActivity)ParentActivity).SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                // Toolbar and toggle go together: without a toolbar no toggle is created, which is
                // why the later toggle calls check _toolbar first.
                _drawerToggle = new MvxActionBarDrawerToggle((Android.App.Activity)Activity, (ParentActivity as INavigationActivity).DrawerLayout, _toolbar, Resource.String.open, Resource.String.close);

                _drawerToggle.DrawerOpened += delegate
                {
                };
                (ParentActivity as INavigationActivity).DrawerLayout.AddDrawerListener(_drawerToggle);
            }
            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // The drawer outlives this view, so the toggle added with the view goes with it.
            if (_drawerToggle != null)
            {
                (ParentActivity as INavigationActivity)?.DrawerLayout.RemoveDrawerListener(_drawerToggle);
            }
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            if (_toolbar != null)
            {
                _drawerToggle.OnConfigurationChanged(newConfig);
            }
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            // You need to call SyncState() to make sure the drawer state is also set
            if (_toolbar != null)
            {
                _drawerToggle.SyncState();
            }
        }
    }
}
