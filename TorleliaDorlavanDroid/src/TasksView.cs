/*
 * Task list fragment shown in the main view's content frame, inflated from fragment_tasks by the
 * base class.
 */
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame)]
    [Android.Runtime.Register("torlelia.dorlavan.droid.fragments.TasksView")]
    public class TasksView : BaseContentFragment<TasksViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_tasks;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            // The refresh runs on each view creation, after the base has inflated and bound the
            // layout, so coming back to this fragment runs it again.
            ViewModel.RefreshCommand.Execute();
            return view;
        }
    }
}
