/*
 * Logs the user off after inactivity. One lazily created instance keeps the last activity time in
 * Settings.ActivityTimeStamp as round-trip text; ReportActivity refreshes it, and Pause makes
 * later checks refresh it instead of timing out. Start runs a background loop that calls
 * ShouldLogOut every 20 seconds. Once the idle time exceeds Settings.AutoLogOffTimespan minutes,
 * the loop publishes a LogOutMessage on the MvvmCross messenger and ends. Stop ends the loop at
 * its next wake-up, and DoLogOutCheck makes the same check on demand.
 */
using System;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Torlelia.Dorlavan.Core.Helpers;

namespace Torlelia.Dorlavan.Core
{
    public class TimeOutHelper
    {
        private static TimeOutHelper _instance;
        private volatile bool _stopActivityTimer;
        private volatile bool _paused;
        private TimeSpan _checkActivityInterval = TimeSpan.FromSeconds(20);

        private TimeOutHelper()
        {
        }

        public static TimeOutHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TimeOutHelper();
                }

                return _instance;
            }
        }

        private DateTime ActivityTimeStamp
        {
            get
            {
                DateTime lastactivity = DateTime.Now;
                // A missing or unparseable stamp is replaced by the current time, so bad data
                // counts as fresh activity rather than as a timeout.
                if (string.IsNullOrEmpty(Settings.ActivityTimeStamp) ||
                    !DateTime.TryParse(Settings.ActivityTimeStamp, out lastactivity))
                {
                    lastactivity = DateTime.Now;
                    Settings.ActivityTimeStamp = lastactivity.ToString("O");
                }

                return lastactivity;
            }
            // The "O" round-trip format keeps the exact time, so TryParse in the getter reads it
            // back.
            set { Settings.ActivityTimeStamp = value.ToString("O"); }
        }

        public void ReportActivity()
        {
            ActivityTimeStamp = DateTime.Now;
            _paused = false;
        }

        public void Start()
        {
            // A loop that was stopped but still waits out its delay goes on.
            _stopActivityTimer = false;
            // Calling Start while the loop is still running only records activity.
            if (logOutTimerTask == null || logOutTimerTask.IsCompleted)
            {
                logOutTimerTask = Task.Run(async () =>
                {
                    var logOut = false;
                    while (!logOut && !_stopActivityTimer)
                    {
                        await Task.Delay(_checkActivityInterval);
                        logOut = ShouldLogOut();
                    }

                    if (logOut)
                        Mvx.Resolve<IMvxMessenger>().Publish(new LogOutMessage(this, LogOutMessage.LogOutTypeEnum.LogOut));
                });
            }
            else
                ReportActivity();
        }

        public void Stop()
        {
            _stopActivityTimer = true;
        }

        private Task logOutTimerTask;

        public void Pause()
        {
            _paused = true;
        }

        public bool ShouldLogOut()
        {
            if (_paused)
            {
                //Reset activity time
                ReportActivity();
                // ReportActivity clears _paused, so it is set again here. The pause then lasts
                // through every check until ReportActivity is called from outside.
                _paused = true;
                return false;
            }

            // Example: with AutoLogOffTimespan at 5 and the last activity 6 minutes ago, this
            // returns true.
            return DateTime.Now - ActivityTimeStamp >
                   TimeSpan.FromMinutes(Settings.AutoLogOffTimespan);
        }

        public bool DoLogOutCheck()
        {
            if (ShouldLogOut())
            {
                Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new LogOutMessage(this, LogOutMessage.LogOutTypeEnum.LogOut));
                return true;
            }

            return false;
        }
    }
}
