/*
 * Navigation parameter holding a storage key for the payload, an optional key for a return
 * argument, and a ClearStack flag.
 */
namespace Torlelia.Dorlavan.Core
{
    public class NavigationData
    {
        public NavigationData()
        {
        }

        /// <summary>
        /// The return key defaults to null; no constructor sets ClearStack, so it stays false until
        /// assigned.
        /// </summary>
        public NavigationData(string storageKey, string returnArgumentStorageKey = null)
        {
            StorageKey = storageKey;
            ReturnArgumentStorageKey = returnArgumentStorageKey;
        }

        public string StorageKey { get; set; }

        public string ReturnArgumentStorageKey { get; set; }

        public bool ClearStack { get; set; }

    }
}
