// Stand-in for the AndroidX and Material libraries the app calls (AppCompat activity and toolbar,
// SearchView, fragments, the drawer, FileProvider, the fingerprint dialog, TabLayout,
// NavigationView): the same objects and lifecycle, kept as state; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace AndroidX.Core.View
{
    public static class GravityCompat
    {
        public const int Start = 0x800003;
        public const int End = 0x800005;
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>A content address for a file of the app, under the provider's authority (named in the manifest).</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            if (!StandIn.Res.Authorities.Contains(authority)) throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            // The address holds only the escaped file name, whereas the real FileProvider puts the
            // name of the matching configured path and the file's path under it, and throws when
            // no configured path holds the file.
            return Android.Net.Uri.Parse($"content://{authority}/{Uri.EscapeDataString(System.IO.Path.GetFileName(file.Path))}");
        }
    }
}

namespace AndroidX.DrawerLayout.Widget
{
    /// <summary>The first child is the content; the others are drawers, shown only while open.</summary>
    public class DrawerLayout : ViewGroup
    {
        readonly List<IDrawerListener> listeners = new List<IDrawerListener>();

        public DrawerLayout(Context context) : base(context) { }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// The gravity is ignored here and one open flag stands for every drawer, whereas AndroidX
        /// checks the drawer at that gravity.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => IsOpen;

        public void OpenDrawer(int gravity)
        {
            if (IsOpen) return;
            IsOpen = true;
            listeners.ToList().ForEach(l => l.OnDrawerOpened(this));
        }

        public void CloseDrawers()
        {
            if (!IsOpen) return;
            IsOpen = false;
            listeners.ToList().ForEach(l => l.OnDrawerClosed(this));
        }

        public void AddDrawerListener(IDrawerListener listener) => listeners.Add(listener);

        public void RemoveDrawerListener(IDrawerListener listener) => listeners.Remove(listener);

        /// <summary>
        /// The AndroidX listener also has OnDrawerSlide and OnDrawerStateChanged; this one has only
        /// the open and close calls.
        /// </summary>
        public interface IDrawerListener
        {
            void OnDrawerOpened(Android.Views.View drawerView);
            void OnDrawerClosed(Android.Views.View drawerView);
        }
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class Toolbar : ViewGroup
    {
        Android.Views.View.IOnClickListener navigationListener;

        public Toolbar(Context context) : base(context) { }

        public string Title { get; set; }

        public void SetNavigationOnClickListener(IOnClickListener listener) => navigationListener = listener;

        /// <summary>A tap on the toolbar is a tap on its navigation (back or drawer) button.</summary>
        public override bool PerformClick()
        {
            // In AndroidX, clicking the Toolbar itself does not reach the navigation listener;
            // only its navigation button does.
            navigationListener?.OnClick(this);
            return base.PerformClick();
        }
    }

    public class SearchView : ViewGroup
    {
        IOnQueryTextListener listener;

        public SearchView(Context context) : base(context) { }

        public string Query { get; private set; } = string.Empty;

        public void SetOnQueryTextListener(IOnQueryTextListener listener) => this.listener = listener;

        public void SetQuery(string query, bool submit)
        {
            Query = query ?? string.Empty;
            listener?.OnQueryTextChange(Query);
            // Submit is sent even for an empty or blank query, whereas the AndroidX SearchView
            // submits only a query with non-blank text.
            if (submit) listener?.OnQueryTextSubmit(Query);
        }

        public interface IOnQueryTextListener
        {
            bool OnQueryTextChange(string newText);
            bool OnQueryTextSubmit(string query);
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class ActionBar
    {
        public bool DisplayHomeAsUp { get; private set; }

        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUp = showHomeAsUp;
    }

    public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; }

        /// <summary>The toolbar that serves as the action bar; the screen's title is its title.</summary>
        public AndroidX.AppCompat.Widget.Toolbar SupportToolbar { get; private set; }

        public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            SupportToolbar = toolbar;
            SupportActionBar = toolbar == null ? null : new ActionBar();
            InvalidateOptionsMenu();
        }
    }
}

namespace AndroidX.Fragment.App
{
    /// <summary>A part of a screen with its own view and lifecycle, run by its activity's FragmentManager.</summary>
    public class Fragment
    {
        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        /// <summary>
        /// When the fragment is detached, this falls back to the app's resources, whereas AndroidX
        /// throws because there is no context.
        /// </summary>
        public Resources Resources => Activity?.Resources ?? StandIn.Res.Resources;
        public bool RetainInstance { get; set; }
        public bool HasOptionsMenu { get; set; }
        public Android.Views.View View { get; internal set; }
        public string Tag { get; internal set; }
        public bool IsResumed => State == 3;
        /// <summary>
        /// This gives the activity's own manager, whereas AndroidX gives each fragment a separate
        /// child manager for its nested fragments.
        /// </summary>
        public FragmentManager ChildFragmentManager => Activity?.SupportFragmentManager;

        /// <summary>0 none, 1 created, 2 started, 3 resumed.</summary>
        internal int State;
        internal int ContainerId;

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(Android.Views.View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>Brings the fragment up or down to a state, making the lifecycle calls on the way.</summary>
        internal void MoveTo(int state, ViewGroup container)
        {
            while (State < state)
            {
                switch (State++)
                {
                    case 0:
                        OnCreate(null);
                        View = OnCreateView(new LayoutInflater(Activity), container, null);
                        if (View != null) container?.AddView(View);
                        OnViewCreated(View, null);
                        OnActivityCreated(null);
                        break;
                    case 1: OnStart(); break;
                    case 2: OnResume(); break;
                }
            }
            while (State > state)
            {
                switch (State--)
                {
                    case 3: OnPause(); break;
                    case 2: OnStop(); break;
                    case 1:
                        OnDestroyView();
                        View?.Parent?.RemoveView(View);
                        View = null;
                        OnDestroy();
                        break;
                }
            }
        }
    }

    public class DialogFragment : Fragment
    {
        /// <summary>
        /// Only the tag is kept: the fragment is neither added to the manager nor shown, unlike
        /// AndroidX, which commits it and shows its dialog.
        /// </summary>
        public virtual void Show(FragmentManager manager, string tag) => Tag = tag;

        /// <summary>
        /// Dismiss does nothing here, whereas AndroidX removes the dialog and its fragment.
        /// </summary>
        public virtual void Dismiss() { }
    }

    /// <summary>Keeps the fragments of an activity by container, with a back stack of replacements.</summary>
    public class FragmentManager
    {
        readonly FragmentActivity activity;
        readonly List<Fragment> fragments = new List<Fragment>();
        readonly Stack<(int ContainerId, Fragment Added, List<Fragment> Removed)> backStack = new Stack<(int, Fragment, List<Fragment>)>();

        internal FragmentManager(FragmentActivity activity) => this.activity = activity;

        public int BackStackEntryCount => backStack.Count;

        public IList<Fragment> Fragments => fragments.ToList();

        public Fragment FindFragmentByTag(string tag) => fragments.FirstOrDefault(f => f.Tag == tag);

        /// <summary>Puts a fragment into a container of the activity in place of those there.</summary>
        public void Replace(int containerId, Fragment fragment, string tag, bool addToBackStack)
        {
            // The replacement runs at once, whereas AndroidX queues a committed transaction and
            // runs it later.
            var removed = fragments.Where(f => f.ContainerId == containerId).ToList();
            removed.ForEach(f => Remove(f));
            if (addToBackStack) backStack.Push((containerId, fragment, removed));
            fragment.Tag = tag;
            Add(containerId, fragment);
        }

        public void Remove(Fragment fragment)
        {
            fragment.MoveTo(0, null);
            fragments.Remove(fragment);
            activity.InvalidateOptionsMenu();
        }

        void Add(int containerId, Fragment fragment)
        {
            var container = activity.FindViewById<ViewGroup>(containerId)
                ?? throw new ArgumentException($"No view found for id {StandIn.Res.NameOf(containerId)} for fragment {fragment.GetType().Name}");
            fragment.Activity = activity;
            fragment.ContainerId = containerId;
            fragments.Add(fragment);
            fragment.MoveTo(activity.FragmentState, container);
            activity.InvalidateOptionsMenu();
        }

        public bool PopBackStackImmediate()
        {
            if (backStack.Count == 0) return false;
            var (containerId, added, removed) = backStack.Pop();
            Remove(added);
            removed.ForEach(f => Add(containerId, f));
            return true;
        }

        public void PopBackStack() => StandIn.Device.Post(() => PopBackStackImmediate());

        internal void MoveAll(int state)
        {
            foreach (var fragment in fragments.ToList())
            {
                fragment.MoveTo(state, activity.FindViewById<ViewGroup>(fragment.ContainerId));
            }
        }
    }

    public class FragmentActivity : Activity
    {
        public FragmentActivity() => SupportFragmentManager = new FragmentManager(this);

        public FragmentManager SupportFragmentManager { get; }

        /// <summary>The state the fragments follow: 1 created, 2 started, 3 resumed.</summary>
        internal int FragmentState { get; private set; } = 1;

        internal void MoveFragments(int state)
        {
            FragmentState = state;
            SupportFragmentManager.MoveAll(state);
        }

        public override void OnBackPressed()
        {
            if (!SupportFragmentManager.PopBackStackImmediate()) base.OnBackPressed();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            SupportFragmentManager.Fragments.ToList().ForEach(f => f.OnConfigurationChanged(newConfig));
        }

        internal override void BuildOptionsMenu(IMenu menu)
        {
            base.BuildOptionsMenu(menu);
            foreach (var fragment in SupportFragmentManager.Fragments.Where(f => f.HasOptionsMenu && f.State > 0))
            {
                fragment.OnCreateOptionsMenu(menu, MenuInflater);
            }
        }

        internal override bool SelectOptionsItem(IMenuItem item)
            => base.SelectOptionsItem(item) || SupportFragmentManager.Fragments.Any(f => f.HasOptionsMenu && f.OnOptionsItemSelected(item));

        internal override void ForEachFragment(Action<Fragment> action) => SupportFragmentManager.Fragments.ToList().ForEach(action);
    }
}

namespace AndroidX.Biometric
{
    public class FingerprintDialogFragment : AndroidX.Fragment.App.DialogFragment { }
}

namespace Google.Android.Material.FloatingActionButton
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
    }
}

namespace Google.Android.Material.Snackbar
{
    public class Snackbar
    {
        public static Snackbar Make(global::Android.Views.View view, string text, int duration)
        {
            // The text is shown as soon as Make is called and Show does nothing, whereas Material
            // shows a snackbar only on Show.
            StandIn.Phone.Show("snackbar: " + text);
            return new Snackbar();
        }

        public void Show() { }
    }
}

namespace Google.Android.Material.Tabs
{
    public class TabLayout : ViewGroup
    {
        readonly List<Tab> tabs = new List<Tab>();

        public TabLayout(Context context) : base(context) { }

        public IReadOnlyList<Tab> Tabs => tabs;
        public Tab SelectedTab { get; private set; }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public Tab NewTab() => new Tab(this);

        public void AddTab(Tab tab) => AddTab(tab, tabs.Count == 0);

        public void AddTab(Tab tab, bool setSelected)
        {
            tabs.Add(tab);
            if (setSelected) tab.Select();
        }

        internal void Select(Tab tab)
        {
            if (SelectedTab == tab) return;
            SelectedTab = tab;
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        }

        public class Tab
        {
            readonly TabLayout parent;

            internal Tab(TabLayout parent) => this.parent = parent;

            public string Text { get; private set; }
            public int Position => parent.tabs.IndexOf(this);
            public bool IsSelected => parent.SelectedTab == this;

            public Tab SetText(string text)
            {
                Text = text;
                return this;
            }

            public void Select() => parent.Select(this);
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab) => Tab = tab;

            public Tab Tab { get; }
        }
    }
}

namespace Google.Android.Material.Navigation
{
    /// <summary>A drawer's list of menu items (from its menu resource); choosing one calls the listener.</summary>
    public class NavigationView : FrameLayout
    {
        IOnNavigationItemSelectedListener listener;

        public NavigationView(Context context) : base(context) { }

        public IMenu Menu { get; } = new global::Android.Views.Menu();

        public void SetNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => this.listener = listener;

        public bool Select(IMenuItem item) => listener?.OnNavigationItemSelected(item) ?? false;

        public interface IOnNavigationItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem menuItem);
        }
    }
}
