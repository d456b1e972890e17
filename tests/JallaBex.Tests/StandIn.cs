using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Xunit;

namespace JallaBex.Tests
{
    /// <summary>
    /// Runs a stand-in of stubs/ as its own process, writes lines to it and reads what it prints.
    /// </summary>
    internal sealed class StandIn : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public StandIn(string name, string argument)
        {
            var directory = AppContext.BaseDirectory.Replace(Path.Combine("tests", "JallaBex.Tests"), Path.Combine("stubs", name));
            this.process = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", "\"" + Path.Combine(directory, name + ".dll") + "\" " + argument)
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                }
            };
            this.process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null)
                    this.lines.Add(e.Data);
            };
            this.process.Start();
            this.process.BeginOutputReadLine();
            this.WaitFor("listening");
        }

        public void Send(string line)
        {
            this.process.StandardInput.WriteLine(line);
        }

        /// <summary>
        /// The next printed line that contains the text; null when none comes in time.
        /// </summary>
        public string Next(string text, int milliseconds)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(milliseconds);
            string line;

            while (this.lines.TryTake(out line, Math.Max(0, (int)(deadline - DateTime.UtcNow).TotalMilliseconds)))
            {
                if (line.Contains(text))
                    return line;
            }

            return null;
        }

        public string WaitFor(string text)
        {
            var line = this.Next(text, 15000);
            Assert.True(line != null, "no line with '" + text + "'");
            return line;
        }

        public void Dispose()
        {
            this.process.Kill(true);
            this.process.WaitForExit();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Collects what the program logs from now on, Verbose included.
        /// </summary>
        public static MemoryAppender CaptureLog()
        {
            var appender = new MemoryAppender();
            var repository = (Hierarchy)log4net.LogManager.GetRepository(typeof(StandIn).Assembly);
            BasicConfigurator.Configure(repository, appender);
            repository.Root.Level = Level.All;
            return appender;
        }
    }
}
