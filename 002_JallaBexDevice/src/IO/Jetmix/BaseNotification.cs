/*
 * Messages flagged as notifications, which the client hands to registered receivers.
 */
namespace JallaBex.Device.IO.Jetmix
{
    public abstract class BaseNotification : BaseMessage
    {
        internal override bool IsNotification
        {
            get
            {
                return true;
            }
        }
    }
}
