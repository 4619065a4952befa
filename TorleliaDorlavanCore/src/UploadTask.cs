/*
 * Uploads one stored media file in chunks and saves each step in the local database, so an
 * interrupted upload can resume. When the item is Idle or still Announcing, a run first announces
 * the file to the server and keeps the new media id and the server's chunk size. It then
 * repeatedly asks the server which chunks it holds and sends the next one. Start begins a
 * background run unless one is still going, Stop cancels it and waits, and Completed reports
 * whether the latest run has ended. Every status or progress change is upserted through
 * IDatabaseService.
 */
using Microsoft.AppCenter.Crashes;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public class UploadTask
    {
        private Task _uploadingTask;

        private readonly IDatabaseService _databaseService;
        private readonly IPatientDataService _patientDataService;
        
        private CancellationTokenSource _internalCancelTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Token source for the current run, linked to the caller's token and the internal source;
        /// cancelling any of them cancels the run, and Stop cancels this one.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();

        public UploadTask(MediaItemStorage mediaItem, IDatabaseService databaseService, IPatientDataService patientDataService)
        {
            MediaItem = mediaItem;

            _databaseService = databaseService;
            _patientDataService = patientDataService;
        }

        public MediaItemStorage MediaItem { get; private set; }

        public Task Start(CancellationToken cancellationToken)
        {
            // A run still in progress is returned unchanged instead of starting a second upload of
            // the same item.
            if (_uploadingTask == null || _uploadingTask.IsCompleted)
            {

                // The previous run's linked source is disposed before it is replaced, and a fresh
                // internal source is made because a cancelled source cannot be reset.
                _cancelTokenSource?.Dispose();

                _internalCancelTokenSource = new CancellationTokenSource();
                _cancelTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _internalCancelTokenSource.Token);

                // Because the token is passed to Task.Run, a run cancelled before it starts never
                // enters uploadingAction.
                _uploadingTask = Task.Run(uploadingAction, _cancelTokenSource.Token);
            }

            return _uploadingTask;
        }

        public async Task Stop()
        {
            // There is nothing to stop when no run was started or cancellation was already
            // requested.
            if (_uploadingTask == null || _cancelTokenSource.IsCancellationRequested)
            {
                return;
            }

            // Task.Run with an async delegate returns a proxy task that reports
            // WaitingForActivation while the upload is in flight, so both statuses count as
            // running; a run that has already finished is left alone.
            if (_uploadingTask.Status != TaskStatus.Running && _uploadingTask.Status != TaskStatus.WaitingForActivation)
            {
                return;
            }

            try
            {
                _cancelTokenSource.Cancel();
                // Awaiting makes Stop return only after the run has unwound and saved its status;
                // the cancellation exception and any other error are swallowed.
                await _uploadingTask;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// True once the latest run has ended in any way, including cancelled or failed; false
        /// before the first Start.
        /// </summary>
        public bool Completed 
        {
            get
            {
                if (_uploadingTask != null)
                {
                    if (_uploadingTask.IsCompleted)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private async Task uploadingAction()
        {
            _cancelTokenSource?.Token.ThrowIfCancellationRequested();

            if (MediaItem == null)
            {
                return;
            }

            try
            {
                // An item left in Announcing by an interrupted run is announced again under a
                // fresh media id.
                if (MediaItem.Status == MediaUploadStatus.Idle
                    || MediaItem.Status == MediaUploadStatus.Announcing)
                {
                    MediaItem.Status = MediaUploadStatus.Announcing;
                    UpdateMediaItem();

                    int treatmentEpisodeId = 0;
                    // A missing or non-numeric episode id leaves 0, which is sent as no episode:
                    // "17" gives 17, while "abc" or null gives null.
                    int.TryParse(MediaItem.Episode?.EpisodeId, out treatmentEpisodeId);

                    var mediaId = Guid.NewGuid().ToString();

                    var fileInfo = new FileInfo(MediaItem.Path);
                    var announcement = new FileAnnouncement
                    {
                        FileName = MediaItem.FullFileName,
                        Length = fileInfo.Length,
                        MimeType = MimeTypes.GetMimeType(MediaItem.FullFileName),
                        TreatmentEpisodeId = treatmentEpisodeId == 0 ? null : treatmentEpisodeId
                    };
                    
                    var result = await _patientDataService.AnnounceMediaUpload(MediaItem.Patient?.Id, mediaId, announcement);
                    // If the announcement fails, the status stays Announcing, the upload block
                    // below is skipped, and the finally block saves that state for a later run.
                    if (result.Success)
                    {
                        MediaItem.MediaId = mediaId;
                        MediaItem.ChunkSize = (int)result.Data.ChunkSize;
                        MediaItem.Status = MediaUploadStatus.Announced;

                        UpdateMediaItem();
                    }
                }

                // A resumed item that is already Announced or Uploading comes straight here and
                // uses its stored MediaId and ChunkSize.
                if (MediaItem.Status == MediaUploadStatus.Announced
                    || MediaItem.Status == MediaUploadStatus.Uploading)
                {
                    using (var fileStream = File.OpenRead(MediaItem.Path))
                    {
                        var currentChunk = 0;

                        // Each pass asks the server which chunks it has and sends the next one;
                        // the loop ends on any server status other than Announced or
                        // PartiallyReceived, or on a failed status or upload call.
                        while (true)
                        {
                            _cancelTokenSource?.Token.ThrowIfCancellationRequested();

                            MediaItem.Status = MediaUploadStatus.Uploading;
                            UpdateMediaItem();

                            var statusResult = await _patientDataService.GetMediaUploadStatus(MediaItem.Patient?.Id, MediaItem.MediaId);

                            if (statusResult.Success)
                            {
                                _cancelTokenSource?.Token.ThrowIfCancellationRequested();

                                if (statusResult.Data.ReceivedChunkIndexes?.Any() == true)
                                {
                                    // The number of chunk indexes the server reports becomes the
                                    // next index to send.
                                    currentChunk = statusResult.Data.ReceivedChunkIndexes.Count;
                                }

                                if (statusResult.Data.Status == ReceivedFileStatus.Announced
                                    || statusResult.Data.Status == ReceivedFileStatus.PartiallyReceived)
                                {
                                    // align position of the stream to next chunk in case current chunk has not been fully uploaded before
                                    var delta = currentChunk * MediaItem.ChunkSize - fileStream.Position;
                                    // With ChunkSize 1000, three chunks received and the stream at
                                    // 2000, delta is 1000 and the stream moves to 3000; a zero or
                                    // negative delta leaves the position unchanged.
                                    if (delta > 0)
                                    {
                                        fileStream.Seek(delta, SeekOrigin.Current);
                                    }

                                    // The remaining size is measured before reading, so the last
                                    // chunk can be short: with 300 bytes left and ChunkSize 1000,
                                    // the block is 300 bytes.
                                    var remainingFileSize = (int)(fileStream.Length - fileStream.Position);
                                    var blockSize = remainingFileSize > MediaItem.ChunkSize ? MediaItem.ChunkSize : remainingFileSize;
                                    var block = new byte[blockSize];

                                    await fileStream.ReadAsync(block, 0, blockSize);

                                    var uploadResult = await _patientDataService.UploadMedia(MediaItem.Patient?.Id, MediaItem.MediaId, currentChunk, block);
                                    
                                    // Progress counts the chunk just sent as done: a 10000-byte
                                    // file with 4000 bytes left before this chunk shows 60.
                                    MediaItem.Progress = 100 - (int)(((float)remainingFileSize / fileStream.Length) * 100);
                                    UpdateMediaItem();

                                    // A failed chunk upload falls through to break, which ends the
                                    // run with status Uploading so a later run resumes from the
                                    // server's count.
                                    if (uploadResult.Success)
                                    {
                                        currentChunk++;
                                        continue;
                                    }
                                }
                                else if (statusResult.Data.Status == ReceivedFileStatus.FullyReceived
                                         || statusResult.Data.Status == ReceivedFileStatus.Completed)
                                {
                                    // Uploaded is set only when the server reports the file fully
                                    // received or completed.
                                    MediaItem.Progress = 100;
                                    MediaItem.Status = MediaUploadStatus.Uploaded;
                                }
                                else if (statusResult.Data.Status == ReceivedFileStatus.Failed)
                                {
                                    MediaItem.Status = MediaUploadStatus.Failed;
                                }
                            }

                            // Reached after a failed status call, a failed chunk upload or a final
                            // server status.
                            break;
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A stopped run keeps the item's status, so a later run resumes it.
            }
            catch (Exception ex)
            {
                // Any other exception marks the item Failed.
                Crashes.TrackError(new Exception("Failed to read/upload media", ex));

                MediaItem.Status = MediaUploadStatus.Failed;
            }
            finally
            {
                // The final state is saved however the run ended, including after cancellation.
                UpdateMediaItem();
            }
        }

        private void UpdateMediaItem()
        {
            _databaseService.UpsertMediaItem(MediaItem);
        }
    }
}
