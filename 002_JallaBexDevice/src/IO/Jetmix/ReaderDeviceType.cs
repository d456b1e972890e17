/*
 * Card reader kinds; the value arrives in a card request's Reader field.
 */
namespace JallaBex.Device.IO.Jetmix
{
    public enum ReaderDeviceType
    {
        ElatecTWN4 = 0
    }
}
