/*
 * Carries a single chunk size value as a 64-bit integer, with no range checks.
 */
namespace Torlelia.Dorlavan.Core
{
    public class AnnounceResult
    {
        public long ChunkSize { get; set; }
    }
}
