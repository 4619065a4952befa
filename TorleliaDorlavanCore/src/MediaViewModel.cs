/*
 * Lists media items newest first and offers actions on each, plus commands to capture or pick new
 * media. While the view is visible, it subscribes on the main thread to media-service status
 * messages and refreshes on each one. Hiding the view unsubscribes, so OnViewShow and OnViewHide
 * must stay paired. Selecting an item shows an action sheet that opens a preview, calls the
 * view-supplied SaveMediaItem, re-uploads, or deletes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;

namespace Torlelia.Dorlavan.Core
{
    public class MediaViewModel : BaseRefreshableViewModel
    {
        /// <summary>
        /// Holds the subscription from the latest OnViewShow, which OnViewHide uses to unsubscribe.
        /// </summary>
        MvxSubscriptionToken _statusChangedToken;

        List<MediaItemStorage> _list;

        /// <summary>
        /// These texts serve both as the action-sheet buttons and as the switch cases, so editing
        /// one text changes what it matches.
        /// </summary>
        const string OPEN = "Openen";
        const string SAVETOALBUM = "Opslaan op toestel";
        const string REUPLOAD = "Opnieuw uploaden";
        const string DELETE = "Verwijderen";

        protected override bool IsRootViewModel => true;

        public MediaViewModel()
        {
            Title = "Media";

            // The default open action navigates to the preview with the item and ignores null; a
            // view can replace it, because the property is settable.
            OpenMediaItem = (MediaItemStorage media) =>
            {
                if (media != null)
                {
                    NavigationService.Navigate<PreviewMediaViewModel, MediaItemStorage>(media);
                }
            };
        }

        public override void OnViewHide()
        {
            base.OnViewHide();

            // Unsubscribe for change messages to refresh the list
            if (_statusChangedToken != null)
            {
                Mvx.Resolve<IMvxMessenger>().Unsubscribe<MediaServiceStatusChangedMessage>(_statusChangedToken);
            }
        }

        public override void OnViewShow()
        {
            base.OnViewShow();

            // Subscribe for change messages to refresh the list
            _statusChangedToken = Mvx.Resolve<IMvxMessenger>().SubscribeOnMainThread<MediaServiceStatusChangedMessage>((o) =>
            {
                // Refresh the list
                RefreshCommand.Execute();
            });

            // Load the media items
            RefreshCommand.Execute();
        }

        public List<MediaItemStorage> List
        {
            get => _list;
            set => SetProperty(ref _list, value);
        }

        public override async Task RefreshCommandImplementation()
        {
            // When HandleResult gives null, List is set to null instead of keeping the previous
            // items.
            var result = await HandleResult(Mvx.Resolve<IMediaService>().GetCurrentMediaItems(), null);
            if (result != null)
            {
                // Example: items stamped 10:00, 12:00 and 11:00 are shown as 12:00, 11:00, 10:00.
                List = result.OrderByDescending(m => m.TimeStamp).ToList();
            }
            else
            {
                List = null;
            }
        }

        public IMvxCommand MediaItemSelectedCommand => new MvxCommand<MediaItemStorage>(async (data) =>
        {
            if (data == null)
            {
                return;
            }

            // Re-upload is offered only for items whose upload failed, and it is appended as the
            // last option.
            var options = new List<string>(new string[] { OPEN, SAVETOALBUM, DELETE });
            if (data.Status == MediaUploadStatus.Failed)
            {
                options.Add(REUPLOAD);
            }

            var result = await UserDialogs.Instance.ActionSheetAsync("Actie", "Annuleren", null, null, options.ToArray());
            // Cancel, or any text that matches no constant, falls through the switch and does
            // nothing.
            switch (result)
            {
                case OPEN:
                    OpenMediaItem?.Invoke(data);
                    break;
                case SAVETOALBUM:
                    SaveMediaItem?.Invoke(data);
                    break;
                case REUPLOAD:
                    Mvx.Resolve<IMediaService>().ReUploadItem(data);
                    break;
                case DELETE:
                    Mvx.Resolve<IMediaService>().DeleteItem(data, showLoading: true);
                    break;
            }
        });

        public Action<MediaItemStorage> OpenMediaItem { get; set; }

        public Action<MediaItemStorage> SaveMediaItem { get; set; }

        /// <summary>
        /// The capture and pick commands only log an analytics event and then hand off to extension
        /// methods on this view model.
        /// </summary>
        public IMvxCommand TakePhotoCommand => new MvxCommand(async () =>
        {
            Analytics.TrackEvent("Event_Media_TakePhoto");
            await this.ShowPhotoMenuAsync();
        });

        public IMvxCommand RecordAudioCommand => new MvxCommand(async () =>
        {
            Analytics.TrackEvent("Event_Media_RecordAudio");
            await this.TakeAudioAsync();
        });

        public IMvxCommand TakeVideoCommand => new MvxCommand(async () =>
        {
            Analytics.TrackEvent("Event_Media_RecordVideo");
            await this.ShowVideoMenuAsync();
        });

        public IMvxCommand PickPhotoCommand => new MvxCommand(async () =>
        {
            Analytics.TrackEvent("Event_Media_PickFile");
            await this.PickFileAsync();
        });

        public IMvxCommand StartScannerCommand => new MvxCommand(async () =>
        {
            Analytics.TrackEvent("Event_Media_Scanner");
            await this.AddScannedMediaAsync();
        });
    }
}
