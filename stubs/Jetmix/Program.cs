// STAND-IN for a Jetmix shake machine, a device that is not rebuilt here. It listens on the TCP
// port given on its command line (on 127.0.0.1); once the device manager connects, it sends each
// line of its standard input as one frame (0x02, the line's UTF-8 bytes, 0x03) and prints each
// frame that comes back. A new connection replaces the old one.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace JallaBex.Stubs.Jetmix
{
    public static class Program
    {
        private static NetworkStream stream;
        private static readonly ManualResetEventSlim connected = new ManualResetEventSlim();

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5090;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Jetmix stand-in listening on 127.0.0.1:" + port);

            Task.Run(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    stream = client.GetStream();
                    connected.Set();
                    Console.WriteLine("connected");
                    Task.Run(() => Read(client));
                }
            });

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                connected.Wait();
                var frame = new List<byte> { 0x02 };
                frame.AddRange(Encoding.UTF8.GetBytes(line));
                frame.Add(0x03);
                stream.Write(frame.ToArray(), 0, frame.Count);
            }

            Thread.Sleep(Timeout.Infinite);
        }

        private static void Read(TcpClient client)
        {
            var stream = client.GetStream();
            var frame = new List<byte>();
            var buffer = new byte[4096];
            int count;

            try
            {
                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        if (buffer[i] == 0x02)
                            frame.Clear();
                        else if (buffer[i] == 0x03)
                            Console.WriteLine("<< " + Encoding.UTF8.GetString(frame.ToArray()));
                        else
                            frame.Add(buffer[i]);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("read failed: " + e.Message);
            }

            Console.WriteLine("disconnected");
        }
    }
}
