/*
 * Shake consistency choices; the backend conversion matches them by name.
 */
namespace JallaBex.Device.IO.Jetmix
{
    public enum ShakeConsistency
    {
        Liquid = 0x04,
        Creamy = 0x02
    }
}
