/*
 * Persists media upload records in a local LiteDB file so they survive between app runs. The
 * database and its "Media" collection are created on the first upsert, delete or list call. Every
 * access goes through one lock, so concurrent upload tasks share a single connection. GetDbPath
 * must be set before that first call.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torlelia.Dorlavan.Core
{
    public class DatabaseService : IDatabaseService
    {
        private LiteDatabase _db;
        private ILiteCollection<MediaItemStorage> _mediaCollection;

        private readonly object _mediaCollectionLock;

        public DatabaseService()
        {
            _mediaCollectionLock = new object();
        }

        public Func<string, string> GetDbPath { get; set; }

        /// <summary>
        /// Opens the database lazily on first use, once, also when upload tasks start together;
        /// until GetDbPath is set the filename is just "filename=" with no path.
        /// </summary>
        private void InitDatabase()
        {
            lock (_mediaCollectionLock)
            {
                if (_db == null)
                {
                    _db = new LiteDatabase("filename=" + GetDbPath?.Invoke("dorlavan.db"));
                    // With UtcDate on, dates read back stay in UTC instead of being converted to
                    // local time.
                    _db.UtcDate = true;

                    InitTables(_db);
                }
            }
        }

        private void InitTables(LiteDatabase db)
        {
            // Registers StorageId as the document id on the global mapper, so Upsert and Delete
            // key on it; the Guid given to DeleteMediaItem is matched against that id.
            BsonMapper.Global.Entity<MediaItemStorage>().Id(t => t.StorageId);

            // The lock InitDatabase already holds is re-entered here, which Monitor locks allow.
            lock (_mediaCollectionLock)
            {
                _mediaCollection = db.GetCollection<MediaItemStorage>("Media");
            }
        }

        public void UpsertMediaItem(MediaItemStorage item)
        {
            InitDatabase();

            lock (_mediaCollectionLock)
            {
                _mediaCollection?.Upsert(item);
            }
        }

        public void DeleteMediaItem(Guid id)
        {
            InitDatabase();

            lock (_mediaCollectionLock)
            {
                _mediaCollection?.Delete(id);
            }
        }

        public List<MediaItemStorage> GetMediaItemList()
        {
            InitDatabase();

            lock (_mediaCollectionLock)
            {
                return _mediaCollection?.FindAll()?.ToList();
            }
        }
    }
}
