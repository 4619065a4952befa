/*
 * Holds access and refresh tokens and a device-activated flag, using snake_case property names.
 */
namespace Torlelia.Dorlavan.Core
{
    public class RestAuthData
    {
        public RestAuthData()
        {
        }

        public string access_token { get; set; }

        public string refresh_token { get; set; }

        public bool device_activated { get; set; }
    }
}
