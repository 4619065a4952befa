/*
 * Drives the media upload queue against a scripted in-process server and checks the item as stored
 * afterwards. Server is a DispatchProxy built as IPatientDataService. Announce calls answer with a
 * chunk size of 1000 or a failure, chunk uploads are recorded, and every other call takes the next
 * scripted status answer from a queue. Server.Upload points an item at a 2500-byte file in a fresh
 * temp folder, runs UploadTask once, and reads the item back from a database in that same folder,
 * so each case judges only what was persisted. The last test instead registers the server and
 * database in the MvvmCross container so MediaService resolves them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin.File;
using MvvmCross.Plugin.Messenger;
using Torlelia.Dorlavan.Core;
using Xunit;
using S = Torlelia.Dorlavan.Core.ReceivedFileStatus;

namespace Torlelia.Dorlavan.Tests
{
    /// <summary>The rules the media queue rests on: the chunk loop against the server's status answers, what is still to do, the cleanup age.</summary>
    public class MediaQueueTests
    {
        /// <summary>A 2500-byte file, its queue, and a server whose answers the test scripts; it keeps the chunks it is sent.</summary>
        public class Server : DispatchProxy
        {
            /// <summary>
            /// Taken in order by every call Invoke does not name; Dequeue on an empty queue throws,
            /// so each case enqueues one answer per status check it expects.
            /// </summary>
            public Queue<ReceivedFileStatusResult> Statuses = new Queue<ReceivedFileStatusResult>();
            public List<(int Index, byte[] Bytes)> Chunks = new List<(int, byte[])>();
            public bool FailAnnounce, FailChunks;
            /// <summary>
            /// Byte i is i*7 cut to a byte, so the content varies along the file and a misplaced or
            /// reordered chunk changes the concatenation checked in the first test.
            /// </summary>
            public byte[] Bytes = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
            /// <summary>
            /// Each Server gets its own temp folder, so the file and database of one case never
            /// carry into the next New().
            /// </summary>
            public string Folder = Directory.CreateTempSubdirectory().FullName;
            public DatabaseService Db;

            public static Server New()
            {
                // DispatchProxy.Create returns the interface type; the double cast reaches the
                // proxy object itself so its fields can be set.
                var server = (Server)(object)DispatchProxy.Create<IPatientDataService, Server>();
                File.WriteAllBytes(Path.Combine(server.Folder, "scan.pdf"), server.Bytes);
                // The database file is resolved by name inside the same temp folder.
                server.Db = new DatabaseService { GetDbPath = name => Path.Combine(server.Folder, name) };
                return server;
            }

            /// <summary>
            /// Dispatch goes by method name only: UploadMedia's third and fourth arguments are
            /// taken as the chunk index and its bytes.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
            {
                "AnnounceMediaUpload" => Task.FromResult(FailAnnounce ? Result<AnnounceResult>.FailedResult("down") : Result<AnnounceResult>.SuccessResult(new AnnounceResult { ChunkSize = 1000 })),
                "UploadMedia" => Chunk((int)args[2], (byte[])args[3]),
                _ => Task.FromResult(Result<ReceivedFileStatusResult>.SuccessResult(Statuses.Dequeue())),
            };

            Task<Result> Chunk(int index, byte[] bytes)
            {
                Chunks.Add((index, bytes));
                return Task.FromResult(FailChunks ? Result.FailedResult("down") : Result.SuccessResult());
            }

            /// <summary>
            /// Path, patient and file name are always overwritten here, so callers only set the
            /// status fields they want the pass to start from.
            /// </summary>
            public async Task<MediaItemStorage> Upload(MediaItemStorage item, params ReceivedFileStatusResult[] answers)
            {
                answers.ToList().ForEach(Statuses.Enqueue);
                item.Path = Path.Combine(Folder, "scan.pdf");
                item.Patient = new Patient { Id = "p1" };
                item.FileName = "scan";
                // Awaited to completion before the database is read, so the returned item shows
                // the state this one pass left behind.
                await new UploadTask(item, Db, (IPatientDataService)(object)this).Start(CancellationToken.None);
                // Single also proves the pass left exactly one row for this StorageId.
                return Db.GetMediaItemList().Single(i => i.StorageId == item.StorageId);
            }
        }

        /// <summary>
        /// Builds a scripted status answer; received lists the chunk indexes the server claims to
        /// hold.
        /// </summary>
        static ReceivedFileStatusResult Answer(S status, params int[] received) => new ReceivedFileStatusResult { Status = status, ReceivedChunkIndexes = received.ToList() };

        [Fact]
        public async Task ChunksFollowTheServersStatusAnswers()
        {
            // A new item: announced, then each chunk the server still lacks, the last one shorter.
            var server = Server.New();
            // Announced follows the announce, then the server holds {0} after chunk 0, {0,1} after
            // chunk 1 and all three after chunk 2; 2500 bytes at chunk size 1000 give chunks of
            // 1000, 1000 and 500 bytes.
            var stored = await server.Upload(new MediaItemStorage(),
                Answer(S.Announced), Answer(S.PartiallyReceived, 0), Answer(S.PartiallyReceived, 0, 1), Answer(S.FullyReceived, 0, 1, 2));
            Assert.Equal(new[] { 0, 1, 2 }, server.Chunks.Select(c => c.Index));
            Assert.Equal(server.Bytes, server.Chunks.SelectMany(c => c.Bytes));
            // The stored chunk size is the one the announce answer gave.
            Assert.Equal((MediaUploadStatus.Uploaded, 100, 1000), (stored.Status, stored.Progress, stored.ChunkSize));

            // An interrupted upload resumes after the chunks the server has.
            server = Server.New();
            // Starts past the announce step with a media id and chunk size; the first answer says
            // 0 and 1 are there, leaving only chunk 2, bytes 2000 to 2499.
            stored = await server.Upload(new MediaItemStorage { Status = MediaUploadStatus.Uploading, MediaId = "m1", ChunkSize = 1000 },
                Answer(S.PartiallyReceived, 0, 1), Answer(S.Completed, 0, 1, 2));
            Assert.Equal(2, server.Chunks.Single().Index);
            Assert.Equal(server.Bytes.Skip(2000), server.Chunks.Single().Bytes);
            // Completed ends as Uploaded just as FullyReceived does.
            Assert.Equal(MediaUploadStatus.Uploaded, stored.Status);
        }

        [Fact]
        public async Task AFailedStepLeavesTheItemWhereTheNextRunPicksItUp()
        {
            var server = Server.New();
            server.FailAnnounce = true;
            // A failed announce leaves the item in Announcing.
            Assert.Equal(MediaUploadStatus.Announcing, (await server.Upload(new MediaItemStorage())).Status);

            server = Server.New();
            server.FailChunks = true;
            // After an Announced answer the chunks fail, and the item stays Uploading for the next
            // run.
            Assert.Equal(MediaUploadStatus.Uploading, (await server.Upload(new MediaItemStorage(), Answer(S.Announced))).Status);

            server = Server.New();
            // A Failed status answer ends the item as Failed before any chunk is sent.
            Assert.Equal(MediaUploadStatus.Failed, (await server.Upload(new MediaItemStorage(), Answer(S.Failed))).Status);
            Assert.Empty(server.Chunks);
        }

        [Fact]
        public async Task UploadedItemsGoAfterAnHourAndOnlyUnfinishedOnesAreToDo()
        {
            var server = Server.New();
            var db = server.Db;
            // A fresh container, so MediaService resolves this test's database, server, messenger
            // and file store rather than anything registered earlier.
            Mvx.IoCProvider = new MvxIoCProvider();
            Mvx.IoCProvider.RegisterSingleton<IDatabaseService>(db);
            Mvx.IoCProvider.RegisterSingleton<IPatientDataService>((IPatientDataService)(object)server);
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.IoCProvider.RegisterSingleton<IMvxFileStore>(new MvxFileStore());
            // Stores an item with the given status and a timestamp minutesOld minutes in the past,
            // and returns its StorageId.
            Guid Item(MediaUploadStatus status, int minutesOld)
            {
                var item = new MediaItemStorage { Status = status, TimeStamp = DateTime.UtcNow.AddMinutes(-minutesOld) };
                db.UpsertMediaItem(item);
                return item.StorageId;
            }
            // Uploaded and 61 minutes old is past the hour, so the trigger removes it; the
            // 59-minute Uploaded item stays, and so does a Failed one at 120 minutes.
            Item(MediaUploadStatus.Uploaded, 61);
            var kept = new[] { Item(MediaUploadStatus.Uploaded, 59), Item(MediaUploadStatus.Failed, 120) };
            var media = new MediaService();

            await media.TriggerUploadTask();

            Assert.Equal(kept.OrderBy(i => i), db.GetMediaItemList().Select(i => i.StorageId).OrderBy(i => i));
            // Uploaded and Failed items do not count as to do.
            Assert.Equal(0, media.GetToDoMediaItemsCount().Data);
            // Idle, Announcing, Announced and Uploading all count, which gives 4.
            new[] { MediaUploadStatus.Idle, MediaUploadStatus.Announcing, MediaUploadStatus.Announced, MediaUploadStatus.Uploading }.ToList().ForEach(s => Item(s, 120));
            Assert.Equal(4, media.GetToDoMediaItemsCount().Data);
        }
    }
}
