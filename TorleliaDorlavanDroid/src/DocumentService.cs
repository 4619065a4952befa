/*
 * Opens a URL in whatever app handles it, and builds temp file paths in the current activity's
 * cache directory.
 */
using System;
using System.IO;
using Android.Content;
using Android.Net;
using MvvmCross;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Presenters;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    public class DocumentService : IDocumentService
    {
        public void OpenDocument(string url, bool isLocal = false)
        {
            Android.Net.Uri uri = Android.Net.Uri.Parse(url);
            Intent intent = new Intent(Intent.ActionView, uri);

            // Needs a current top activity, because the intent is started from it.
            var topActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>();
            topActivity.Activity.StartActivity(intent);
        }

        public string GetTempFileName(string extensions = "")
        {
            var topActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>();

            // Only the name of the system temp file is reused; a name tmp1.tmp with ".pdf" gives
            // <cache>/tmp1.tmp.pdf, and that path is not created here.
            return Path.Combine(topActivity.Activity.CacheDir.AbsolutePath, Path.GetFileName(Path.GetTempFileName()) + extensions);
        }
    }
}
