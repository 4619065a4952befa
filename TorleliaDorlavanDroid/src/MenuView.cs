using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Google.Android.Material.Navigation;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using System;
using System.Threading.Tasks;
using Torlelia.Dorlavan.Core;
using Torlelia.Dorlavan.Droid.Views;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// Side menu placed in the main view's container. The calendar item starts checked.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.container) ]
    [Android.Runtime.Register("torlelia.dorlavan.droid.fragments.MenuFragment")]
    public class MenuView : BaseContentFragment<MenuViewModel>, NavigationView.IOnNavigationItemSelectedListener
    {
        private NavigationView navigationView;
        private IMenuItem previousMenuItem;

        protected override int FragmentId => Resource.Layout.fragment_menu;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            
            navigationView = view.FindViewById<NavigationView>(Resource.Id.navigationView);
            navigationView.SetNavigationItemSelectedListener(this);
            navigationView.Menu.FindItem(Resource.Id.calendar).SetChecked(true);

            return view;
        }

        public bool OnNavigationItemSelected(IMenuItem item)
        {
            // Only one item stays checked at a time, because the previous one is cleared before
            // the chosen one, which may be the same, is checked.
            previousMenuItem?.SetChecked(false);
            item.SetCheckable(true);
            item.SetChecked(true);
            previousMenuItem = item;

            // Not awaited, so the drawer closes and navigation happens after this method has
            // already returned true.
            Navigate(item.ItemId);

            return true;
        }

        private async Task Navigate(int itemId)
        {
            ((MainView)Activity).DrawerLayout.CloseDrawers();
            // A short delay lets the drawer close before the new screen is shown. The menu item is
            // named by its resource entry name.
            await Task.Delay(TimeSpan.FromMilliseconds(250));
            ViewModel.MenuItemClickCommand.Execute(new MenuItem(Resources.GetResourceEntryName(itemId)));
        }
    }
}
