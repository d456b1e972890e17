/*
 * Requests from the machine, flagged as notifications so registered receivers get them.
 */
namespace JallaBex.Device.IO.Jetmix
{
    public abstract class BaseServerRequest : BaseMessage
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
