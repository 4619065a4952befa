/*
 * Tracks one locally stored media file and its upload. It holds the path and file name parts, the
 * patient and episode, the chunk position and size, and an upload status that drives the progress
 * flag and the status text.
 */
using System;

namespace Torlelia.Dorlavan.Core
{
    public class MediaItemStorage
	{
		/// <summary>
		/// Each new instance gets a fresh StorageId and a UTC creation time, so callers need not
		/// assign them; the public setters can still replace both.
		/// </summary>
		public MediaItemStorage()
		{
			StorageId = Guid.NewGuid();
			TimeStamp = DateTime.UtcNow;
		}

		public Guid StorageId { get; set; }

		public DateTime TimeStamp { get; set; }

		public Patient Patient { get; set; }

		public TreatmentEpisode Episode { get; set; }

		public MediaType MediaType { get; set; }

		public string Path { get; set; }

        public string ThumbnailPath { get; set; }
        /// <summary>
        /// A whitespace-only path counts as no thumbnail.
        /// </summary>
        public bool HasThumbnail => !string.IsNullOrWhiteSpace(ThumbnailPath);

        public string FileName { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// Plain concatenation: FileName "scan" with Extension ".jpg" gives "scan.jpg", so
        /// Extension must carry its own dot.
        /// </summary>
        public string FullFileName => FileName + Extension;

		public string MediaId { get; set; }

		public int Chunk { get; set; }

		public int ChunkSize { get; set; }

        public MediaUploadStatus Status { get; set; }

        public int Progress { get; set; }

        /// <summary>
        /// True for every status except Uploaded, including Failed.
        /// </summary>
        public bool ShowProgress => Status != MediaUploadStatus.Uploaded;

        public string StatusText
        {
            get
            {
                switch (Status)
                {
                    case MediaUploadStatus.Idle:
                        return "Wachten...";
                    case MediaUploadStatus.Announcing:
                        return "Upload aanmelden...";
                    case MediaUploadStatus.Announced:
                        return "Aangemeld";
                    case MediaUploadStatus.Uploading:
                        return "Uploaden...";
                    case MediaUploadStatus.Uploaded:
                        return "Toegevoegd";
                    case MediaUploadStatus.Failed:
                        return "Uploaden mislukt";
                }

                // Any status value not matched above falls through to this fallback text.
                return "Onbekend";
            }
        }
    }
}
