/*
 * Shake sizes; like the other shake enums, converted to backend values by name.
 */
namespace JallaBex.Device.IO.Jetmix
{
    public enum ShakeSize
    {
        Small = 0x00,
        Large = 0x01
    }
}
