using System.Collections.Generic;

namespace JallaBex.Device.Manager
{
    /// <summary>
    /// The device manager's settings: the stored backend account and the machines it runs.
    /// </summary>
    public class Settings
    {
        public long Id { get; set; }

        public string Label { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Base URL of the backend, e.g. http://127.0.0.1:5080.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// Allows vends while the backend cannot be reached.
        /// </summary>
        public bool EmergencyMode { get; set; }

        public List<JetmixSettings> Jetmix { get; set; }
    }

    /// <summary>
    /// One Jetmix machine and where to reach it.
    /// </summary>
    public class JetmixSettings
    {
        public long Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Time-out of the machine's backend requests in milliseconds.
        /// </summary>
        public int RequestTimeout { get; set; }

        public string Address { get; set; }

        public int Port { get; set; }
    }
}
