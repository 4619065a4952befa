// Stand-in for MvvmCross's Android platform (MvvmCross.Platforms.Android.*, MvvmCross.Binding.*):
// activities and fragments that carry a view model and tell it their lifecycle, the binding
// inflater, the drawer toggle, the fragment presentation attribute and the view presenter that
// opens activities, puts fragments into their host's container and closes views.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.DrawerLayout.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        public object DataContext { get; set; }
    }
}

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>The activity on top of the Device's stack.</summary>
    public class MvxAndroidCurrentTopActivity : IMvxAndroidCurrentTopActivity
    {
        public Activity Activity => StandIn.Device.Current?.TopActivity;
    }
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public static class MvxBindingContextOwnerExtensions
    {
        /// <summary>Inflates Resources/layout/NAME.xml with its local:MvxBind bindings on the owner's data context.</summary>
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup)
        {
            var context = owner as Context ?? (owner as AndroidX.Fragment.App.Fragment)?.Activity ?? global::Android.App.Application.Context;
            var view = StandIn.Inflater.Inflate(context, resourceId, owner.BindingContext?.DataContext);
            viewGroup?.AddView(view);
            return view;
        }
    }
}

namespace MvvmCross.Platforms.Android.Binding.Views
{
    /// <summary>A list whose rows are made from the item template and bound to their item.</summary>
    public class MvxListView : global::Android.Widget.ListView
    {
        System.Collections.IEnumerable itemsSource;

        public MvxListView(Context context) : base(context) { }

        public int ItemTemplateId { get; set; }
        public System.Windows.Input.ICommand ItemClick { get; set; }
        public System.Windows.Input.ICommand ItemLongClick { get; set; }

        public override System.Collections.IList Items => itemsSource?.Cast<object>().ToList() ?? new List<object>();

        public System.Collections.IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is System.Collections.Specialized.INotifyCollectionChanged old) old.CollectionChanged -= Changed;
                itemsSource = value;
                if (value is System.Collections.Specialized.INotifyCollectionChanged now) now.CollectionChanged += Changed;
                Rebuild();
            }
        }

        void Changed(object sender, EventArgs e) => Rebuild();

        void Rebuild()
        {
            RemoveAllViews();
            foreach (var item in Items)
            {
                AddView(ItemTemplateId != 0 ? StandIn.Inflater.Inflate(Context, ItemTemplateId, item) : new global::Android.Widget.TextView(Context) { Text = item?.ToString() });
            }
        }

        public override void PerformItemClick(int position) => Run(ItemClick, position);

        public override void PerformItemLongClick(int position) => Run(ItemLongClick, position);

        void Run(System.Windows.Input.ICommand command, int position)
        {
            var item = Items[position];
            if (command?.CanExecute(item) == true) command.Execute(item);
        }
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    /// <summary>An AppCompat activity with a view model: it tells the view model its lifecycle and binds its layout to it.</summary>
    public class MvxActivity : AppCompatActivity, IMvxBindingContextOwner
    {
        public const string ViewModelExtra = "MvxViewModelInstance";

        IMvxViewModel viewModel;

        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public IMvxViewModel ViewModel
        {
            get => viewModel;
            set
            {
                viewModel = value;
                BindingContext.DataContext = value;
            }
        }

        internal override object BindingSource => ViewModel;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // The view model arrives as the object itself in the intent extras; MvvmCross's own
            // presenter keeps an instance in a cache and sends a key with a serialized request,
            // because real Android extras cannot hold plain objects.
            if (ViewModel == null && Intent?.Extras.TryGetValue(ViewModelExtra, out var instance) == true) ViewModel = (IMvxViewModel)instance;
            ViewModel?.ViewCreated();
        }

        protected override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        protected override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        protected override void OnStop()
        {
            ViewModel?.ViewDisappeared();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            ViewModel?.ViewDestroy(IsFinishing);
            base.OnDestroy();
        }
    }

    public class MvxActivity<TViewModel> : MvxActivity where TViewModel : class, IMvxViewModel
    {
        public new TViewModel ViewModel
        {
            get => (TViewModel)base.ViewModel;
            set => base.ViewModel = value;
        }
    }
}

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    public class MvxFragment : AndroidX.Fragment.App.Fragment, IMvxBindingContextOwner
    {
        IMvxViewModel viewModel;

        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public IMvxViewModel ViewModel
        {
            get => viewModel;
            set
            {
                viewModel = value;
                BindingContext.DataContext = value;
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel?.ViewCreated();
        }

        public override void OnStart()
        {
            base.OnStart();
            ViewModel?.ViewAppearing();
        }

        public override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        public override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        public override void OnStop()
        {
            ViewModel?.ViewDisappeared();
            base.OnStop();
        }

        public override void OnDestroy()
        {
            ViewModel?.ViewDestroy(true);
            base.OnDestroy();
        }
    }
}

namespace MvvmCross.Platforms.Android.Views.AppCompat
{
    /// <summary>Links a toolbar's navigation button to the drawer: a tap opens or closes it.</summary>
    public class MvxActionBarDrawerToggle : DrawerLayout.IDrawerListener, View.IOnClickListener
    {
        readonly DrawerLayout drawerLayout;

        public MvxActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, AndroidX.AppCompat.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            this.drawerLayout = drawerLayout;
            toolbar?.SetNavigationOnClickListener(this);
        }

        public event EventHandler DrawerOpened;
        public event EventHandler DrawerClosed;

        public void OnClick(View v)
        {
            if (drawerLayout.IsOpen) drawerLayout.CloseDrawers();
            else drawerLayout.OpenDrawer(AndroidX.Core.View.GravityCompat.Start);
        }

        public void OnDrawerOpened(View drawerView) => DrawerOpened?.Invoke(this, EventArgs.Empty);

        public void OnDrawerClosed(View drawerView) => DrawerClosed?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Empty in this stub, as is SyncState; the AppCompat toggle redraws its navigation icon to
        /// match the drawer in both. The constructor here also ignores the activity and the two
        /// content description resources, which the real toggle uses for its accessibility text.
        /// </summary>
        public void OnConfigurationChanged(Configuration newConfig) { }

        public void SyncState() { }
    }
}

namespace MvvmCross.Platforms.Android.Presenters.Attributes
{
    /// <summary>Shows a fragment view in the container of the activity whose view model is the host.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxFragmentPresentationAttribute : Attribute
    {
        public const int DefaultFragmentContentId = 0x01020002;

        public MvxFragmentPresentationAttribute(Type activityHostViewModelType = null, int fragmentContentId = DefaultFragmentContentId, bool addToBackStack = false)
        {
            ActivityHostViewModelType = activityHostViewModelType;
            FragmentContentId = fragmentContentId;
            AddToBackStack = addToBackStack;
        }

        public Type ActivityHostViewModelType { get; }
        public int FragmentContentId { get; }
        public bool AddToBackStack { get; }
    }
}

namespace MvvmCross.Platforms.Android.Presenters
{
    /// <summary>
    /// Shows the view of a view model on the Device: an activity view is started by an intent that
    /// carries the view model; a fragment view goes into the container its MvxFragmentPresentation
    /// names in the activity of its host view model. The view of a view model is the class whose
    /// generic base type names it (BaseActivity&lt;TViewModel&gt;, MvxActivity&lt;T&gt;...).
    /// </summary>
    public class MvxAndroidViewPresenter : IMvxViewPresenter
    {
        readonly Assembly[] viewAssemblies;
        readonly ConcurrentDictionary<Type, Type> views = new ConcurrentDictionary<Type, Type>();

        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies) => viewAssemblies = androidViewAssemblies.ToArray();

        public Type ViewTypeFor(Type viewModelType) => views.GetOrAdd(viewModelType, vm =>
            viewAssemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => !t.IsAbstract && Names(t, vm))
            ?? throw new InvalidOperationException("No view for " + vm.Name));

        static bool Names(Type type, Type viewModelType)
        {
            for (var t = type.BaseType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericArguments().Contains(viewModelType)) return true;
            }
            return false;
        }

        public virtual Task<bool> Show(MvxViewModelRequest request) => OnUi(() =>
        {
            var viewType = ViewTypeFor(request.ViewModelType);
            if (typeof(MvxFragment).IsAssignableFrom(viewType)) ShowFragment(viewType, request);
            else StandIn.Device.Current.StartActivity(CreateIntentForRequest(request), StandIn.Device.Current.TopActivity);
        });

        protected virtual Intent CreateIntentForRequest(MvxViewModelRequest request)
            => new Intent(global::Android.App.Application.Context, ViewTypeFor(request.ViewModelType)).PutExtra(MvxActivity.ViewModelExtra, request.ViewModelInstance);

        protected virtual void ShowFragment(Type viewType, MvxViewModelRequest request)
        {
            var attribute = viewType.GetCustomAttribute<MvxFragmentPresentationAttribute>() ?? new MvxFragmentPresentationAttribute();
            // Unlike MvvmCross, which starts the host activity first when it is not shown, this
            // throws when no shown MvxActivity has the host view model; with no host type given,
            // the last MvxActivity in the Device's list is used.
            var host = StandIn.Device.Current.Activities.OfType<MvxActivity>().LastOrDefault(a => attribute.ActivityHostViewModelType == null || a.ViewModel?.GetType() == attribute.ActivityHostViewModelType)
                ?? throw new InvalidOperationException($"{viewType.Name} needs its host {attribute.ActivityHostViewModelType?.Name}, which is not shown");
            var fragment = (MvxFragment)Activator.CreateInstance(viewType);
            fragment.ViewModel = request.ViewModelInstance;
            host.SupportFragmentManager.Replace(attribute.FragmentContentId, fragment, viewType.Name, attribute.AddToBackStack);
        }

        public virtual Task<bool> Close(IMvxViewModel viewModel) => OnUi(() =>
        {
            foreach (var activity in StandIn.Device.Current.Activities.ToList())
            {
                if (activity is MvxActivity view && view.ViewModel == viewModel)
                {
                    activity.Finish();
                    return;
                }
                var fragment = (activity as AndroidX.Fragment.App.FragmentActivity)?.SupportFragmentManager.Fragments.OfType<MvxFragment>().FirstOrDefault(f => f.ViewModel == viewModel);
                if (fragment != null)
                {
                    fragment.Activity.SupportFragmentManager.Remove(fragment);
                    return;
                }
            }
        });

        static Task<bool> OnUi(Action action)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            StandIn.Device.Post(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                    throw;
                }
            });
            return done.Task;
        }
    }
}
