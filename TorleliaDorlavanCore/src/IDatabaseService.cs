/*
 * Declares local storage for MediaItemStorage records, with insert-or-update, delete by Guid and
 * list-all, plus a settable delegate that maps a string to the database path.
 */
using System;
using System.Collections.Generic;
using LiteDB;

using Torlelia.Dorlavan.Core.Helpers;
using Torlelia.Dorlavan.Core.Services.Interfaces;

namespace Torlelia.Dorlavan.Core
{
    public interface IDatabaseService
    {
        Func<string, string> GetDbPath { get; set; }
        void UpsertMediaItem(MediaItemStorage item);
        void DeleteMediaItem(Guid id);
        List<MediaItemStorage> GetMediaItemList();
    }
}
