/*
 * Previews one media item from the view model in an image view and turns the back button into
 * delete-and-close.
 */
using Torlelia.Dorlavan.Core;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;

using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;

using Android.Views;
using Android.Widget;

namespace Torlelia.Dorlavan.Droid
{
    [Activity(Theme = "@style/AppTheme.View")]
    public class AddMediaView : BaseActivity<AddMediaViewModel>
    {
        private Android.Graphics.Bitmap bmp;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.AddMediaView);

            InitToolbar();
            InitView();
        }

        public void InitView()
        {
            // Frees a bitmap left from an earlier InitView call before replacing it.
            bmp?.Recycle();
            bmp?.Dispose();
            bmp = null;

            // Videos get a small system thumbnail and photos a full-size decode; other types leave
            // bmp null, which clears the image.
            if (ViewModel.Media.MediaType == MediaType.Video)
            {
                bmp = Android.Media.ThumbnailUtils.CreateVideoThumbnail(ViewModel.Media.Path, Android.Provider.ThumbnailKind.MiniKind);
            }
            else if (ViewModel.Media.MediaType == MediaType.Photo)
            {
                bmp = Android.Graphics.BitmapFactory.DecodeFile(ViewModel.Media.Path);
            }

            FindViewById<ImageView>(Resource.Id.image)?.SetImageBitmap(bmp);
        }

        public override void OnBackPressed()
        {
            // Base is not called, so leaving the screen is up to the command.
            ViewModel.DeleteAndCloseCommand.Execute();
        }
    }
}
