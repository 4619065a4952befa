/*
 * Stores a typed value under a string key and fetches it back by that key.
 */
namespace Torlelia.Dorlavan.Core
{
    public interface IArgumentStoreService
    {
        string StoreArgument<T>(T argument);
        string StoreArgument<T>(T argument, string key);
        T GetArgumentAndForget<T>(string key);
    }
}
