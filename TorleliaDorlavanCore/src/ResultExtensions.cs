/*
 * Unwraps a Result to its Data on success and to the type's default (null or zero) otherwise. The
 * Task overload awaits first and then applies the same rule.
 */
using System.Threading.Tasks;

namespace Torlelia.Dorlavan.Core
{
    public static class ResultExtensions
    {
        public static T GetDataOnSuccess<T>(this Result<T> result)
        {
            if (result.Success)
            {
                return result.Data;
            }
            return default;
        }

        public static async Task<T> GetDataOnSuccess<T>(this Task<Result<T>> resultTask)
        {
            return (await resultTask).GetDataOnSuccess();
        }
    }
}
