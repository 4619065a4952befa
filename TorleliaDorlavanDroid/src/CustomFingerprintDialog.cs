/*
 * Fingerprint dialog fragment that, each time it resumes, tints its img field with the app's
 * primary colour when that field holds an image view.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Biometric;

namespace Torlelia.Dorlavan.Droid
{
    public class CustomFingerprintDialog : FingerprintDialogFragment
    {
        private ImageView img;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();

            // Skipped while img is null, so resuming does not fail on it.
            if (img != null)
            {
                img.SetColorFilter(StyleHelper.PrimaryDroidColor);
            }
        }
    }
}
