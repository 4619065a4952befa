/*
 * Plain data describing a file: name, MIME type, length, and an optional episode id that is null
 * when absent.
 */
namespace Torlelia.Dorlavan.Core
{
    public class FileAnnouncement
    {
        public string FileName { get; set; }
        public string MimeType { get; set; }
        public long Length { get; set; }
        public int? TreatmentEpisodeId { get; set; }
    }
}
