/*
 * Status report for a received file: its id, status, chunk size and the indexes of chunks already
 * received, which default to an empty list.
 */
using System;
using System.Collections.Generic;

namespace Torlelia.Dorlavan.Core
{
    public class ReceivedFileStatusResult
    {
        public Guid FileId { get; set; }

        public ReceivedFileStatus Status { get; set; }

        public long ChunkSize { get; set; }

        public List<int> ReceivedChunkIndexes { get; set; } = new List<int>();
    }
}
