using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// A view model shown with "ClearStack" in its presentation bundle (NavigateAndClearStack)
    /// starts a new task, so no earlier screen stays behind it.
    /// </summary>
    public class Presenter : MvxAndroidViewPresenter
    {
        public Presenter(IEnumerable<Assembly> androidViewAssemblies) : base(androidViewAssemblies)
        {
        }

        protected override Intent CreateIntentForRequest(MvxViewModelRequest request)
        {
            var intent = base.CreateIntentForRequest(request);
            if (request.PresentationValues != null && request.PresentationValues.ContainsKey("ClearStack"))
            {
                intent.AddFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            }
            return intent;
        }
    }
}
