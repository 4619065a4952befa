/*
 * Signs the user in against the REST backend with one of three grant types (B2C ID token, username
 * and password, or demo), each sent with this device's id, or activates the device with a numeric
 * PIN. When the call returns data, every path writes the new access and refresh tokens into
 * Settings, records whether the device still needs activation, clears the activity timestamp and
 * marks the user as stored. The REST Result is returned as it came; three of the four methods turn
 * thrown exceptions into a failed Result with a fixed Dutch message.
 */
using Torlelia.Dorlavan.Core.Helpers;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using MvvmCross;
using System;

namespace Torlelia.Dorlavan.Core
{
    public class AuthDataService : BaseDataService, IAuthDataService
    {
        public AuthDataService()
        { }

        public async Task<Result> AuthenticateB2CUser(string idToken)
        {
            // The device id is resolved from the container at call time, so IDeviceInfoService
            // must be registered before any sign-in.
            var deviceId = Mvx.Resolve<IDeviceInfoService>().DeviceId;

            var postData = new Dictionary<string, object>
            {
                {"b2c_id_token", idToken},
                {"grant_type", "b2c_id_token"},
                {"device_id", deviceId}
            };

            var result = await RestService.Authenticate(postData);

            var data = result.GetDataOnSuccess();

            // Settings change only when the call produced data; otherwise the previously stored
            // tokens stay as they were.
            if (data != null)
            {
                Settings.AccessToken = data.access_token;
                Settings.RefreshToken = data.refresh_token;
                // The server reports whether the device is activated; the stored flag is its
                // inverse.
                Settings.DeviceNeedsActivation = !data.device_activated;
                Settings.ActivityTimeStamp = string.Empty;
                Settings.UserStored = true;
                Settings.IsAbakusUser = false;
            }

            return result;
        }

        public async Task<Result> AuthenticateUser(string username, string password)
        {
            try
            {
                var deviceId = Mvx.Resolve<IDeviceInfoService>().DeviceId;

                var postData = new Dictionary<string, object>
                {
                    {"username", username ?? string.Empty},
                    {"password", password ?? string.Empty},
                    {"grant_type", "password"},
                    {"device_id", deviceId}
                };

                var result = await RestService.Authenticate(postData);

                var data = result.GetDataOnSuccess();

                if (data != null)
                {
                    Settings.AccessToken = data.access_token;
                    Settings.RefreshToken = data.refresh_token;
                    Settings.DeviceNeedsActivation = !data.device_activated;
                    Settings.ActivityTimeStamp = string.Empty;
                    Settings.UserStored = true;
                    // The pattern is unanchored, so it matches a 6, four digits and one or more
                    // lowercase letters anywhere in the name: "61234ab" and "x61234abc" match,
                    // "61234AB" does not.
                    Settings.IsAbakusUser = Regex.IsMatch(username, @"6\d{4}[a-z]+");
                }

                return result;
            }
            catch (Exception ex)
            {
                return Result.FailedResult("Het is niet gelukt om in te loggen.", ex);
            }
        }

        public async Task<Result> AuthenticateDemoUser()
        {
            try
            {
                var deviceId = Mvx.Resolve<IDeviceInfoService>().DeviceId;

                var postData = new Dictionary<string, object>
                {
                    {"grant_type", "demo"},
                    {"device_id", deviceId}
                };

                var result = await RestService.Authenticate(postData);

                var data = result.GetDataOnSuccess();

                if (data != null)
                {
                    Settings.AccessToken = data.access_token;
                    Settings.RefreshToken = data.refresh_token;
                    Settings.DeviceNeedsActivation = !data.device_activated;
                    Settings.ActivityTimeStamp = string.Empty;
                    Settings.UserStored = true;
                    Settings.IsAbakusUser = false;
                }

                return result;
            }
            catch (Exception ex)
            {
                return Result.FailedResult("Het is niet gelukt om in te loggen.", ex);
            }
        }

        public async Task<Result> ActivateUser(int activationCode)
        {
            try
            {
                // Only the PIN is sent; the tokens that come back replace those saved by the
                // earlier sign-in.
                var content = new RestActivationData()
                {
                    Pincode = activationCode,
                };

                var result = await RestService.ActivateUser(content);

                var data = result.GetDataOnSuccess();

                if (data != null)
                {
                    Settings.AccessToken = data.access_token;
                    Settings.RefreshToken = data.refresh_token;
                    Settings.DeviceNeedsActivation = !data.device_activated;
                    Settings.ActivityTimeStamp = string.Empty;
                    Settings.UserStored = true;
                    Settings.IsAbakusUser = false;
                }

                return result;
            }
            catch (Exception ex)
            {
                return Result.FailedResult("Activatie code niet (langer) geldig.", ex);
            }
        }
    }
}
