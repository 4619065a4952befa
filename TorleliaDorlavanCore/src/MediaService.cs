/*
 * Keeps media items in the local database and uploads them from a single background scheduling
 * loop. Queueing an item, re-uploading one or calling TriggerUploadTask starts the loop when none
 * is running. Each pass, about once a second, drops finished UploadTask instances and starts at
 * most one new one while fewer than three run. It then publishes a status message and rereads the
 * pending items. A run first deletes uploaded items older than an hour and ends when nothing is
 * pending and no task remains; Stop, reached through DeleteAllMediaItems, cancels the token shared
 * by the loop and its tasks.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public class MediaService : IMediaService
    {

        /// <summary>
        /// Cap on concurrently running UploadTask instances in the scheduling loop.
        /// </summary>
        private const int MAX_UPLOAD_TASKS = 3;

        private IDatabaseService _db;
        private IDatabaseService Db
        {
            get
            {
                if (_db == null)
                {
                    _db = Mvx.IoCProvider.Resolve<IDatabaseService>();
                }
                return _db;
            }
        }

        /// <summary>
        /// Uploaded items whose TimeStamp is at least this old are deleted at the start of each
        /// loop run.
        /// </summary>
        readonly TimeSpan _mediaItemLifeTime = TimeSpan.FromMinutes(60);
        CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();

        // UploadTasks per storage id; the scheduling loop, deletes and re-uploads use it from
        // different threads.
        ConcurrentDictionary<Guid, UploadTask> _uploadTasks = new ConcurrentDictionary<Guid, UploadTask>();
        Task _schedulingTask;

        /// <summary>
        /// Moves every stored path to the given folder while keeping the file name:
        /// "/a/old/img1.jpg" with folder "/b/new" becomes "/b/new/img1.jpg". Thumbnails are
        /// rewritten only when HasThumbnail is set, and each item is saved back.
        /// </summary>
        public void SetMediaFolder(string mediaFolder)
        {
            var allItems = GetMediaItemsFromStorage();
            if (allItems?.FirstOrDefault() == null)
            {
                return;
            }
            foreach (var item in allItems)
            {
                string fileName = Path.GetFileName(item.Path);
                item.Path = Path.Combine(mediaFolder, fileName);
                if (item.HasThumbnail)
                {
                    string thumbFileName = Path.GetFileName(item.ThumbnailPath);
                    item.ThumbnailPath = Path.Combine(mediaFolder, thumbFileName);
                }
                Db.UpsertMediaItem(item);
            }
        }

        public Result<int> GetToDoMediaItemsCount()
        {
            var items = GetToDoMediaItems();
            // A null list falls through to the zero result.
            if (items != null)
            {
                return Result<int>.SuccessResult(items.Count);
            }
            return Result<int>.SuccessResult(0);
        }


        void InsertOrUpdateMediaItemInStorage(MediaItemStorage item)
        {
            Db.UpsertMediaItem(item);
        }

        async Task DeleteExpiredMediaItems()
        {
            // TimeStamp is subtracted from DateTime.UtcNow, so it is treated as UTC. An item
            // uploaded 61 minutes ago qualifies; one uploaded 59 minutes ago stays.
            var expiredDoneItems = GetMediaItemsFromStorage()
                .Where(i => i.Status == MediaUploadStatus.Uploaded && DateTime.UtcNow - i.TimeStamp >= _mediaItemLifeTime);

            foreach (var item in expiredDoneItems)
            {
                await DeleteItem(item, false);
            }
        }

        public async Task DeleteAllMediaItems()
        {
            var allItems = GetMediaItemsFromStorage();
            foreach (var item in allItems)
            {
                // No loading dialog is shown per item, and DeleteItem turns failures into a failed
                // result, so one bad item does not stop the rest.
                await DeleteItem(item, false);
            }
            await Stop();
        }


        List<MediaItemStorage> GetMediaItemsFromStorage()
        {
            var items = Db.GetMediaItemList();
            if (items == null)
            {
                return new List<MediaItemStorage>();
            }
            return items;
        }


        public void AddMediaItemToUploadQueue(MediaItemStorage item)
        {
            InsertOrUpdateMediaItemInStorage(item);
            TriggerUploadTask();
        }


        public Result<List<MediaItemStorage>> GetCurrentMediaItems()
        {
            return Result<List<MediaItemStorage>>.SuccessResult(GetMediaItemsFromStorage());
        }


        List<MediaItemStorage> GetToDoMediaItems()
        {
            // Idle, Announcing, Announced and Uploading count as unfinished work; items in any
            // other status, such as Uploaded, no longer keep the loop alive.
            return GetMediaItemsFromStorage().Where(l => l.Status == MediaUploadStatus.Idle ||
                                                l.Status == MediaUploadStatus.Announcing ||
                                                l.Status == MediaUploadStatus.Announced ||
                                                l.Status == MediaUploadStatus.Uploading).ToList();
        }

        async Task Stop()
        {
            if (_schedulingTask == null || _cancelTokenSource.IsCancellationRequested)
            {
                return;
            }

            // Task.Run with an async delegate returns a proxy task that reports
            // WaitingForActivation while the delegate runs, so both statuses mean the loop is
            // live.
            if (_schedulingTask.Status == TaskStatus.Running || _schedulingTask.Status == TaskStatus.WaitingForActivation)
            {
                try
                {
                    _cancelTokenSource.Cancel();
                    await _schedulingTask;
                } catch (Exception)
                {

                }
                // Awaiting the cancelled loop throws, so the tasks are let go after the catch.
                _uploadTasks.Clear();
            }
        }

        public Task TriggerUploadTask()
        {
            // A new token source is created only for a new loop; while a loop runs, later calls
            // return that same task instead of starting another.
            if (_schedulingTask == null
                || _schedulingTask.IsCompleted)
            {
                _cancelTokenSource?.Dispose();
                _cancelTokenSource = new CancellationTokenSource();
                _schedulingTask = Task.Run(uploadingAction, _cancelTokenSource.Token);
            }

            return _schedulingTask;
        }

        async Task uploadingAction()
        {
            _cancelTokenSource?.Token.ThrowIfCancellationRequested();
            await DeleteExpiredMediaItems();

            // upload tasks
            var mediaItems = GetToDoMediaItems();
            int mediaItemCount = mediaItems.Count;

            var patientDataService = Mvx.IoCProvider.Resolve<IPatientDataService>();

            // Runs while anything is pending or any task is still tracked. A stopped task leaves
            // the dictionary only once its Completed flag is seen here.
            while (mediaItemCount > 0 || _uploadTasks.Count > 0)
            {
                _cancelTokenSource?.Token.ThrowIfCancellationRequested();
                foreach (var t in _uploadTasks.Where(t => t.Value.Completed).ToList())
                {
                    _uploadTasks.TryRemove(t.Key, out _);
                }
                if (_uploadTasks.Count < MAX_UPLOAD_TASKS)
                {
                    // Picks the first pending item that has no tracked task. With five pending
                    // items, a new upload starts each second until three are running.
                    var newItem = mediaItems.FirstOrDefault(t => !_uploadTasks.ContainsKey(t.StorageId));
                    if (newItem != null && !_uploadTasks.ContainsKey(newItem.StorageId))
                    {
                        var task = new UploadTask(newItem, Db, patientDataService);
                        task.Start(_cancelTokenSource.Token);
                        _uploadTasks.TryAdd(newItem.StorageId, task);
                    }
                }

                // Cancelling the token makes this delay throw, which ends the loop; Stop swallows
                // that exception.
                await Task.Delay(1000, _cancelTokenSource.Token);
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new MediaServiceStatusChangedMessage(this));
                mediaItems = GetToDoMediaItems();
                mediaItemCount = mediaItems.Count;
            }
        }

        public async Task ReUploadItem(MediaItemStorage item)
        {

            // The item is reset to Idle and left to the loop. It is picked up again only after its
            // old task, once Completed, has been removed from the dictionary.
            if (_uploadTasks.TryGetValue(item.StorageId, out var task))
            {
                await task.Stop();
            }

            item.Status = MediaUploadStatus.Idle;
            InsertOrUpdateMediaItemInStorage(item);
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new MediaServiceStatusChangedMessage(this));
            TriggerUploadTask();
        }

        public async Task<Result> DeleteItem(MediaItemStorage item, bool showLoading = true)
        {
            if (showLoading)
            {
                UserDialogs.Instance.ShowLoading();
            }
            try
            {
                // Runs on a background task: it stops any upload of the item, deletes its file and
                // thumbnail (ignoring IOException), removes the record and notifies listeners. Any
                // other exception is returned as a failed result, and the loading dialog is hidden
                // on both paths.
                var result = await Task.Run(async () =>
                {
                    if (_uploadTasks.TryGetValue(item.StorageId, out var task))
                    {
                        await task.Stop();
                    }
                    try
                    {
                        Mvx.IoCProvider.Resolve<IMvxFileStore>().DeleteFile(item.Path);
                        if (item.HasThumbnail)
                        {
                            Mvx.IoCProvider.Resolve<IMvxFileStore>().DeleteFile(item.ThumbnailPath);
                        }
                    }
                    catch (IOException) { }
                    Db.DeleteMediaItem(item.StorageId);
                    Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new MediaServiceStatusChangedMessage(this));

                    return Result.SuccessResult();
                });

                if (showLoading)
                {
                    UserDialogs.Instance.HideLoading();
                }

                return result;
            } catch (Exception e)
            {
                if (showLoading)
                {
                    UserDialogs.Instance.HideLoading();
                }
                return Result.FailedResult("Het is verwijderen is mislukt.", e);
            }
        }
    }
}
