using System;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    /// <summary>
    /// The installed app's version, as the manifest's versionName gives it.
    /// </summary>
    public class AppInfoService : IAppInfoService
    {
        public Result<string> GetAppVersion()
        {
            try
            {
                return Result<string>.SuccessResult(Xamarin.Essentials.VersionTracking.CurrentVersion);
            }
            catch (Exception ex)
            {
                return Result<string>.FailedResult("De versie kon niet bepaald worden.", ex);
            }
        }
    }
}
