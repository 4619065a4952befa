/*
 * Reports the app's version string, wrapped in a Result.
 */
namespace Torlelia.Dorlavan.Core
{
    public interface IAppInfoService
    {
        Result<string> GetAppVersion();
    }
}
