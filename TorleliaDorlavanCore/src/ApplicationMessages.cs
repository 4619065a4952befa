/*
 * Defines two MvvmCross messenger messages, each passing its sender to the base MvxMessage.
 * LogOutMessage also records which of its two log-out kinds was requested, and that kind is LogOut
 * unless the caller passes another.
 */
using MvvmCross.Plugin.Messenger;

namespace Torlelia.Dorlavan.Core
{
    public class ApplicationToBackgroundMessage : MvxMessage
    {
        public ApplicationToBackgroundMessage(object sender) : base(sender)
        {
        }
    }

    public class LogOutMessage : MvxMessage
    {
        public LogOutMessage(object sender, LogOutTypeEnum logOutType = LogOutTypeEnum.LogOut) : base(sender)
        {
            LogOutType = logOutType;
        }

        public LogOutTypeEnum LogOutType { get; set; }

        public enum LogOutTypeEnum
        {
            CleanLogOut,
            LogOut,
        }
    }

}
