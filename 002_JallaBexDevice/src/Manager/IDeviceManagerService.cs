namespace JallaBex.Device.Manager
{
    /// <summary>
    /// Runs the devices of the settings.
    /// </summary>
    public interface IDeviceManagerService
    {
        /// <summary>
        /// Creates and opens every device of the settings.
        /// </summary>
        void Start();

        /// <summary>
        /// Closes every device.
        /// </summary>
        void Stop();
    }
}
