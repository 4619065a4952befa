/*
 * Manages locally held media items and their upload: set the media folder, queue items, trigger
 * uploading, count pending items, list current items, re-upload, and delete one item or all of
 * them.
 */
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public interface IMediaService
    {
        void SetMediaFolder(string path);
        Task DeleteAllMediaItems();
        void AddMediaItemToUploadQueue(MediaItemStorage item);
        Task TriggerUploadTask();
        Result<int> GetToDoMediaItemsCount();
        Result<System.Collections.Generic.List<MediaItemStorage>> GetCurrentMediaItems();
        Task ReUploadItem(MediaItemStorage item);
        Task<Result> DeleteItem(MediaItemStorage item, bool showLoading = true);
    }
}
