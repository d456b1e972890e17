/*
 * Empty BaseCommand subtype; not a BaseMessage, so received frames never become it.
 */
namespace JallaBex.Device.IO.Jetmix
{
    public abstract class BaseClientRequest : BaseCommand
    {
    }
}
