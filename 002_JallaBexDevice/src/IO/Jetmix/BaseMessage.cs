/*
 * Empty BaseCommand subtype; received JSON is accepted only as one of these.
 */
namespace JallaBex.Device.IO.Jetmix
{
    public abstract class BaseMessage : BaseCommand
    {
    }
}
