/*
 * Settings page shown as a fragment in the main screen's content frame and kept off the back
 * stack; only its layout is chosen here, and the rest comes from the base fragment.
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
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("torlelia.dorlavan.droid.fragments.SettingsView")]
    public class SettingsView : BaseContentFragment<SettingsViewModel>
    {
        protected override int FragmentId => Resource.Layout.SettingsView;
    }
}
