using Android.App;
using Android.OS;

using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class PictureViewerView : BaseActivity<PictureViewerViewModel>
    {
        /// <summary>
        /// Shows the picture the view model read at Initialize over the whole screen; the image is
        /// bound in the layout.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.PictureViewerView);

            InitToolbar();
        }
    }
}
