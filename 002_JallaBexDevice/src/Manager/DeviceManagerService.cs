/*
 * Start builds one CWA.Jetmix device for each entry in the settings' Jetmix list, keeps it in a
 * list and opens it at once. Stop closes every listed device and empties the list. Device.Open
 * only starts the open attempts on a background task, so Start returns without waiting for any
 * machine to answer.
 */
using System.Collections.Generic;
using JallaBex.Events;
using JallaBex.Support;

namespace JallaBex.Device.Manager
{
    /// <summary>
    /// Creates a Jetmix device for each machine in the settings, opens them and closes them on stop.
    /// </summary>
    public class DeviceManagerService : IDeviceManagerService
    {
        private readonly ISettingsService settingsService;
        private readonly EventBroker eventBroker;
        private readonly List<Device> devices = new List<Device>();

        public DeviceManagerService(ISettingsService settingsService, EventBroker eventBroker)
        {
            this.settingsService = settingsService;
            this.eventBroker = eventBroker;
        }

        public void Start()
        {
            // Settings are read once per Start, so machines added to the file are picked up only
            // by a later Start.
            foreach (var jetmix in this.settingsService.Load().Jetmix)
            {
                var device = new CWA.Jetmix(this, this.settingsService, this.eventBroker, jetmix.Id, jetmix.Name, jetmix.RequestTimeout, jetmix.Address, jetmix.Port);
                this.devices.Add(device);
                device.Open();
            }
        }

        public void Stop()
        {
            // Close marks each device closed before closing it, which ends any retry loop still
            // running; clearing the list lets a later Start build fresh devices.
            this.devices.ForEach(device => device.Close());
            this.devices.Clear();
        }
    }
}
