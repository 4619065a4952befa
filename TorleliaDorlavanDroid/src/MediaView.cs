/*
 * Fragment listing media items and carrying out the two file actions the view model delegates to
 * it. OnCreateView hands SaveMediaItem and OpenMediaItem to the view model, builds the view, then
 * refreshes the list. Saving copies the item into a public folder chosen by media type and has the
 * media scanner index it. Opening passes a FileProvider content URI to whatever app can view that
 * file type.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("torlelia.dorlavan.droid.fragments.MediaView")]
    public class MediaView : BaseContentFragment<MediaViewModel>
    {
        protected override int FragmentId => Resource.Layout.MediaView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Set before the view is built and refreshed, so item actions from the list can call
            // back into this fragment.
            ViewModel.OpenMediaItem = OpenMediaItem;
            ViewModel.SaveMediaItem = SaveMediaItem;

            View view = base.OnCreateView(inflater, container, savedInstanceState);

            ViewModel.RefreshCommand.Execute();

            return view;
        }

        private async void SaveMediaItem(MediaItemStorage media)
        {
            // A null item does nothing, not even the loading indicator.
            if (media != null)
            {
                try
                {
                    UserDialogs.Instance.ShowLoading();
                    // The copy runs off the UI thread; the finally block hides the loading
                    // indicator whether or not the copy works.
                    await Task.Run(() =>
                    {
                        // Documents is the fallback; video goes to Movies, photos to Pictures and
                        // audio to Music.
                        string dirType = Android.OS.Environment.DirectoryDocuments;
                        if (media.MediaType == MediaType.Video)
                        {
                            dirType = Android.OS.Environment.DirectoryMovies;
                        }

                        if (media.MediaType == MediaType.Photo)
                        {
                            dirType = Android.OS.Environment.DirectoryPictures;
                        }

                        if (media.MediaType == MediaType.Audio)
                        {
                            dirType = Android.OS.Environment.DirectoryMusic;
                        }

                        var directory = Android.OS.Environment.GetExternalStoragePublicDirectory(dirType);
                        var filePath = Path.Combine(directory.Path, media.FullFileName);
                        try
                        {
                            // Overwrites any file of the same name already in that folder.
                            File.Copy(media.Path, filePath, true);

                            // Adds the copied file to the device's media index so other apps can
                            // find it.
                            Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                            Android.Net.Uri contentUri = Android.Net.Uri.FromFile(new Java.IO.File(filePath));
                            mediaScanIntent.SetData(contentUri);
                            Activity.SendBroadcast(mediaScanIntent);
                        }
                        catch (Exception exception)
                        {
                            // A failed copy or scan shows an alert instead of throwing.
                            UserDialogs.Instance.Alert("Het is niet gelukt om het bestand op te slaan.");
                        }
                    }
                    );
                }
                catch (Exception exception)
                {
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                }
            }
        }

        private async void OpenMediaItem(MediaItemStorage media)
        {
            if (media.Path == null)
            {
                return;
            }

            var path = media.Path;

            try
            {
                // The MIME type comes from the path's extension, so clip.mp4 gives mp4 and
                // video/mp4.
                var ext = MimeTypeMap.GetFileExtensionFromUrl(path);
                var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(ext);

                Java.IO.File file = new Java.IO.File(path);
                file.SetReadable(true);

                Intent viewFileIntent = new Intent(Intent.ActionView);
                // Uses a content URI from the app's FileProvider instead of a file URI; the
                // authority must match the provider declared for this app.
                var fileUri = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, "nl.torlelia.dorlavan.fileprovider", file);

                viewFileIntent.SetDataAndType(fileUri, mimeType);
                // GrantReadUriPermission lets the viewing app read that content URI.
                viewFileIntent.SetFlags(ActivityFlags.NewTask | ActivityFlags.NewDocument | ActivityFlags.GrantReadUriPermission);
                Activity.StartActivity(viewFileIntent);
            }
            catch (ActivityNotFoundException exception)
            {
                // Raised when no installed app can view this MIME type.
                await UserDialogs.Instance.AlertAsync("U mist de app om dit bestand mee te bekijken.");
            }
        }
    }
}
