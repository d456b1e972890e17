/*
 * Outcome of a vend; only Successfull leads to a usage report.
 */
namespace JallaBex.Device.IO.Jetmix
{
    public enum VendingStatus
    {
        Successfull = 0x00,
        Aborted = 0x01,
        Error = 0x02
    }
}
