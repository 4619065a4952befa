using MvvmCross.Plugin.Messenger;

namespace Torlelia.Dorlavan.Core
{
    /// <summary>
    /// Message to notify a change in the media service status
    /// </summary>
    public class MediaServiceStatusChangedMessage : MvxMessage
    {
        /// <summary>
        /// Sent with no data; receivers read the current state from the media service themselves.
        /// </summary>
        public MediaServiceStatusChangedMessage(object sender) : base(sender)
        {
        }
    }
}
