/*
 * Info page shown as a fragment inside the main screen's content frame; each time its view is
 * created, it asks the view model to refresh.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Microsoft.AppCenter.Analytics;
using Torlelia.Dorlavan.Core;
using System.Timers;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// Hosted by the MainViewModel activity in content_frame, and not added to the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("torlelia.dorlavan.droid.fragments.InfoView")]
    public class InfoView : BaseContentFragment<InfoViewModel>
    {
        protected override int FragmentId => Resource.Layout.InfoView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            ViewModel.RefreshCommand.Execute();

            return view;
        }
    }
}
