/*
 * Shake base choices; the backend conversion matches them by name, not value.
 */
namespace JallaBex.Device.IO.Jetmix
{
    public enum ShakeBase
    {
        Water = 0x00,
        Milk = 0x40
    }
}
