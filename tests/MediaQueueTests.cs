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

namespace Torlelia.Dorlavan.Tests
{
    /// <summary>The rules the media queue rests on: the chunk loop against the server's status answers, what is still to do, the cleanup age.</summary>
    public class MediaQueueTests
    {
        /// <summary>A server whose upload answers the test scripts; it keeps the chunks it is sent.</summary>
        public class ScriptedServer : DispatchProxy
        {
            public Queue<ReceivedFileStatusResult> Statuses = new Queue<ReceivedFileStatusResult>();
            public List<(int Index, byte[] Bytes)> Chunks = new List<(int, byte[])>();
            public bool FailAnnounce, FailChunks;

            protected override object Invoke(MethodInfo method, object[] args)
            {
                switch (method.Name)
                {
                    case "AnnounceMediaUpload":
                        return Task.FromResult(FailAnnounce ? Result<AnnounceResult>.FailedResult("down") : Result<AnnounceResult>.SuccessResult(new AnnounceResult { ChunkSize = 1000 }));
                    case "UploadMedia":
                        Chunks.Add(((int)args[2], (byte[])args[3]));
                        return Task.FromResult(FailChunks ? Result.FailedResult("down") : Result.SuccessResult());
                    default:
                        return Task.FromResult(Result<ReceivedFileStatusResult>.SuccessResult(Statuses.Dequeue()));
                }
            }
        }

        static ReceivedFileStatusResult Answer(ReceivedFileStatus status, params int[] received)
            => new ReceivedFileStatusResult { Status = status, ReceivedChunkIndexes = received.ToList() };

        static (DatabaseService Db, ScriptedServer Server, byte[] Bytes, string Path) NewQueue()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var bytes = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
            var path = Path.Combine(folder, "scan.pdf");
            File.WriteAllBytes(path, bytes);
            var server = DispatchProxy.Create<IPatientDataService, ScriptedServer>() as ScriptedServer;
            return (new DatabaseService { GetDbPath = name => Path.Combine(folder, name) }, server, bytes, path);
        }

        static async Task<MediaItemStorage> Upload(DatabaseService db, ScriptedServer server, MediaItemStorage item, params ReceivedFileStatusResult[] answers)
        {
            answers.ToList().ForEach(server.Statuses.Enqueue);
            item.Patient = new Patient { Id = "p1" };
            item.FileName = "scan";
            item.Extension = ".pdf";
            await new UploadTask(item, db, (IPatientDataService)(object)server).Start(CancellationToken.None);
            return db.GetMediaItemList().Single(i => i.StorageId == item.StorageId);
        }

        [Fact]
        public async Task ChunksFollowTheServersStatusAnswers()
        {
            // A new item: announced, then each chunk the server still lacks, the last one shorter.
            var (db, server, bytes, path) = NewQueue();
            var stored = await Upload(db, server, new MediaItemStorage { Path = path },
                Answer(ReceivedFileStatus.Announced), Answer(ReceivedFileStatus.PartiallyReceived, 0),
                Answer(ReceivedFileStatus.PartiallyReceived, 0, 1), Answer(ReceivedFileStatus.FullyReceived, 0, 1, 2));
            Assert.Equal(new[] { 0, 1, 2 }, server.Chunks.Select(c => c.Index));
            Assert.Equal(bytes, server.Chunks.SelectMany(c => c.Bytes));
            Assert.Equal((MediaUploadStatus.Uploaded, 100, 1000), (stored.Status, stored.Progress, stored.ChunkSize));

            // An interrupted upload resumes after the chunks the server has.
            (db, server, bytes, path) = NewQueue();
            stored = await Upload(db, server, new MediaItemStorage { Path = path, Status = MediaUploadStatus.Uploading, MediaId = "m1", ChunkSize = 1000 },
                Answer(ReceivedFileStatus.PartiallyReceived, 0, 1), Answer(ReceivedFileStatus.Completed, 0, 1, 2));
            Assert.Equal(2, server.Chunks.Single().Index);
            Assert.Equal(bytes.Skip(2000), server.Chunks.Single().Bytes);
            Assert.Equal(MediaUploadStatus.Uploaded, stored.Status);
        }

        [Fact]
        public async Task AFailedStepLeavesTheItemWhereTheNextRunPicksItUp()
        {
            var (db, server, _, path) = NewQueue();
            server.FailAnnounce = true;
            Assert.Equal(MediaUploadStatus.Announcing, (await Upload(db, server, new MediaItemStorage { Path = path })).Status);

            (db, server, _, path) = NewQueue();
            server.FailChunks = true;
            Assert.Equal(MediaUploadStatus.Uploading, (await Upload(db, server, new MediaItemStorage { Path = path }, Answer(ReceivedFileStatus.Announced))).Status);

            (db, server, _, path) = NewQueue();
            Assert.Equal(MediaUploadStatus.Failed, (await Upload(db, server, new MediaItemStorage { Path = path }, Answer(ReceivedFileStatus.Failed))).Status);
            Assert.Empty(server.Chunks);

            // A file gone from the device fails the item instead of ending the queue.
            (db, server, _, _) = NewQueue();
            Assert.Equal(MediaUploadStatus.Failed, (await Upload(db, server, new MediaItemStorage { Path = "gone.pdf" })).Status);
        }

        [Fact]
        public async Task UploadedItemsGoAfterAnHourAndOnlyUnfinishedOnesAreToDo()
        {
            var (db, server, _, _) = NewQueue();
            Mvx.IoCProvider = new MvxIoCProvider();
            Mvx.IoCProvider.RegisterSingleton<IDatabaseService>(db);
            Mvx.IoCProvider.RegisterSingleton<IPatientDataService>((IPatientDataService)(object)server);
            Mvx.IoCProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.IoCProvider.RegisterSingleton<IMvxFileStore>(new MvxFileStore());
            MediaItemStorage Item(MediaUploadStatus status, int minutesOld)
            {
                var item = new MediaItemStorage { Status = status, TimeStamp = DateTime.UtcNow.AddMinutes(-minutesOld) };
                db.UpserMediaItem(item);
                return item;
            }
            var expired = Item(MediaUploadStatus.Uploaded, 61);
            var recent = Item(MediaUploadStatus.Uploaded, 59);
            var failed = Item(MediaUploadStatus.Failed, 120);
            var media = new MediaService();

            await media.TriggerUploadTask();

            Assert.Equal(new[] { recent.StorageId, failed.StorageId }.OrderBy(i => i), db.GetMediaItemList().Select(i => i.StorageId).OrderBy(i => i));
            Assert.Equal(0, media.GetToDoMediaItemsCount().Data);
            foreach (var status in new[] { MediaUploadStatus.Idle, MediaUploadStatus.Announcing, MediaUploadStatus.Announced, MediaUploadStatus.Uploading })
            {
                Item(status, 120);
            }
            Assert.Equal(4, media.GetToDoMediaItemsCount().Data);
        }
    }
}
