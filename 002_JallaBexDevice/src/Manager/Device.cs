using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using JallaBex.Events;
using JallaBex.Rest;

namespace JallaBex.Device.Manager
{
    /// <summary>
    /// A machine that the device manager runs: opened until it is closed, reopened by itself after
    /// a lost connection, and sending its events to the backend.
    /// </summary>
    public abstract class Device
    {
        private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(3);

        protected readonly ILog logger;
        protected readonly IDeviceManagerService deviceManagerService;
        protected readonly ISettingsService settingsService;
        private readonly EventBroker eventBroker;
        private int opening;
        private volatile bool closed;

        protected Device(IDeviceManagerService deviceManagerService, ISettingsService settingsService, EventBroker eventBroker, long id, string name, int requestTimeout)
        {
            this.logger = LogManager.GetLogger(this.GetType());
            this.deviceManagerService = deviceManagerService;
            this.settingsService = settingsService;
            this.eventBroker = eventBroker;
            this.Id = id;
            this.Name = name;
            this.RequestTimeout = requestTimeout;
        }

        public long Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Time-out of backend requests in milliseconds.
        /// </summary>
        public int RequestTimeout { get; private set; }

        /// <summary>
        /// Opens the device in the background, retrying until the machine is up or the device is
        /// closed.
        /// </summary>
        public void Open()
        {
            this.closed = false;
            this.StartOpening(false);
        }

        public void Close()
        {
            this.closed = true;
            this.Close(false);
        }

        protected virtual void Open(bool reconnect)
        {
            this.logger.InfoFormat("Device '{0}' ({1}) {2}", this.Name, this.Id, reconnect ? "reconnected" : "opened");
        }

        protected virtual void Close(bool reconnect)
        {
            this.logger.InfoFormat("Device '{0}' ({1}) closed{2}", this.Name, this.Id, reconnect ? " for reconnect" : "");
        }

        /// <summary>
        /// Closes and reopens the device; ignored while a reconnect already runs.
        /// </summary>
        protected void OnConnectionLost()
        {
            if (!this.closed)
                this.StartOpening(true);
        }

        private void StartOpening(bool reconnect)
        {
            if (Interlocked.Exchange(ref this.opening, 1) == 1)
                return;

            Task.Run(async () =>
            {
                try
                {
                    if (reconnect)
                        this.Close(true);

                    while (!this.closed)
                    {
                        try
                        {
                            this.Open(reconnect);
                            break;
                        }
                        catch (Exception e)
                        {
                            this.logger.WarnFormat("Device '{0}' ({1}) could not be opened, retrying in {2}s: {3}", this.Name, this.Id, RetryDelay.TotalSeconds, e.Message);
                            await Task.Delay(RetryDelay);
                        }
                    }
                }
                finally
                {
                    Interlocked.Exchange(ref this.opening, 0);
                }
            });
        }

        protected Task SendEventAsync<T>(CardIdentificationEventDto request, Action<T> onSuccess, Action<IEnumerable<EventError>> onErrors)
        {
            return this.eventBroker.SendAsync(request, this.RequestTimeout, onSuccess, onErrors);
        }

        protected Task SendEventAsync(CardIdentificationEventDto request, Action<IEnumerable<EventError>> onErrors)
        {
            return this.eventBroker.SendAsync<object>(request, this.RequestTimeout, null, onErrors);
        }

        /// <summary>
        /// True when the backend could not be reached, which emergency mode decides.
        /// </summary>
        protected bool IsHandledByEmergencyMode(IEnumerable<EventError> errors)
        {
            return errors.Any(e => e.IsServerUnreachable);
        }

        /// <summary>
        /// Whether the settings allow vends while the backend cannot be reached.
        /// </summary>
        protected bool HandleEmergencyMode()
        {
            bool allowed = this.settingsService.Load().EmergencyMode;
            this.logger.WarnFormat("Backend unreachable, emergency mode {0} the vend on device '{1}'", allowed ? "allows" : "refuses", this.Name);
            return allowed;
        }
    }
}
