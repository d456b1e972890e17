/*
 * Sets up basic console logging, then either does a one-off login from the command-line arguments
 * and exits with 0 or 1, or runs the device manager until SIGINT or SIGTERM arrives. Both paths
 * share one SettingsService and EventBroker.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using log4net;
using log4net.Config;
using JallaBex.API;
using JallaBex.Device.Manager;
using JallaBex.Events;

namespace JallaBex
{
    /// <summary>
    /// Starts the device manager with the settings file named on the command line, or logs in with
    /// "login USER PASSWORD DOMAIN".
    /// </summary>
    public static class Program
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Program));

        public static int Main(string[] args)
        {
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));

            // Login needs exactly four arguments starting with "login". For example, "login a b"
            // has three arguments, so it is neither a login nor a single settings path, and the
            // manager runs with settings.json beside the program.
            bool login = args.Length == 4 && args[0] == "login";
            var settingsService = new SettingsService(args.Length == 1 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.json"));
            var eventBroker = new EventBroker(settingsService);
            var loginService = new LoginService(settingsService, eventBroker);

            if (login)
            {
                bool success = loginService.Login(args[1], args[2], args[3]).Result;
                Console.WriteLine(success ? "Login succeeded" : "Login failed");
                return success ? 0 : 1;
            }

            logger.InfoFormat("Logged in: {0}", loginService.IsLoggedIn());

            var deviceManager = new DeviceManagerService(settingsService, eventBroker);
            var stop = new ManualResetEventSlim();
            Action<PosixSignalContext> onSignal = context =>
            {
                // Cancel keeps the runtime from ending the process at once, so Main can go on to
                // Stop and close the devices.
                context.Cancel = true;
                stop.Set();
            };

            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal))
            {
                deviceManager.Start();
                // Blocks the main thread while the devices work on background tasks.
                stop.Wait();
                deviceManager.Stop();
            }

            return 0;
        }
    }
}
