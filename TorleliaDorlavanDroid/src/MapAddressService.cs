/*
 * Opens an address in a map app through a geo intent started from the current top activity.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using MvvmCross;
using Torlelia.Dorlavan.Core;

namespace Torlelia.Dorlavan.Droid
{
    public class MapAddressService : IMapAddressService
    {
        public Task ViewAddress(string address)
        {
            // Each space and each backslash-n pair becomes '+', so "Main St 1" gives
            // geo:0,0?q=Main+St+1, a text search.
            Uri geoLocation = Uri.Parse("geo:0,0?q=" + address.Replace("\\n", "+").Replace(" ", "+"));
            var intent = new Intent(Intent.ActionView, geoLocation);

            var topActivity = Mvx.Resolve<MvvmCross.Platforms.Android.IMvxAndroidCurrentTopActivity>();
            topActivity.Activity.StartActivity(intent);

            return Task.CompletedTask;
        }
    }
}
