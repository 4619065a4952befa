using Android.App;
using Android.OS;
using Android.Widget;

using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class PictureViewerView : BaseActivity<PictureViewerViewModel>
    {
        private Android.Graphics.Bitmap bmp;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.PictureViewerView);

            InitToolbar();
            InitView();
        }

        /// <summary>
        /// Shows the image data the view model read at Initialize over the whole screen; without
        /// data the image view stays empty.
        /// </summary>
        public void InitView()
        {
            var data = ViewModel.ImageData;
            if (data != null)
            {
                bmp = Android.Graphics.BitmapFactory.DecodeByteArray(data, 0, data.Length);
            }

            FindViewById<ImageView>(Resource.Id.image)?.SetImageBitmap(bmp);
        }
    }
}
