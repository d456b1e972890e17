using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using log4net;

namespace JallaBex.Device.IO
{
    /// <summary>
    /// A TCP connection that hands each chunk it reads to the subclass and raises ConnectionLost
    /// when the peer goes away.
    /// </summary>
    public abstract class TcpClient
    {
        protected readonly ILog logger;

        private readonly string host;
        private readonly int port;
        private System.Net.Sockets.TcpClient client;
        private NetworkStream stream;

        /// <summary>
        /// Raised when the peer closes the connection or reading fails, but not after Disconnect.
        /// </summary>
        public event EventHandler ConnectionLost;

        protected TcpClient(string host, int port)
        {
            this.logger = LogManager.GetLogger(this.GetType());
            this.host = host;
            this.port = port;
        }

        /// <summary>
        /// True from a successful Connect until Disconnect, also after the peer has gone.
        /// </summary>
        public bool IsConnected { get; private set; }

        public void Connect()
        {
            var client = new System.Net.Sockets.TcpClient();

            try
            {
                client.Connect(this.host, this.port);
            }
            catch
            {
                client.Dispose();
                throw;
            }

            this.client = client;
            this.stream = client.GetStream();
            this.IsConnected = true;
            Task.Run(() => this.Read(client));
        }

        public virtual void Disconnect()
        {
            var client = this.client;
            this.client = null;
            this.IsConnected = false;

            if (client != null)
                client.Dispose();
        }

        public void Write(byte[] data)
        {
            this.stream.Write(data, 0, data.Length);
        }

        protected abstract void OnDataReceived(byte[] data);

        protected void OnConnectionLost()
        {
            var handler = this.ConnectionLost;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// A failed socket counts as a lost connection; any other fault leaves the connection as
        /// it is.
        /// </summary>
        protected void OnCommunicationError(Exception e)
        {
            if (e is IOException || e is SocketException || e is ObjectDisposedException)
                this.OnConnectionLost();
        }

        private async Task Read(System.Net.Sockets.TcpClient client)
        {
            var buffer = new byte[4096];

            try
            {
                var stream = client.GetStream();
                int count;

                while ((count = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    var data = new byte[count];
                    Array.Copy(buffer, data, count);
                    this.OnDataReceived(data);
                }
            }
            catch (Exception e)
            {
                if (client == this.client)
                    this.logger.Warn("Error reading from " + this.host + ":" + this.port, e);
            }

            // A connection closed by Disconnect is no longer the current one.
            if (client == this.client)
            {
                this.logger.WarnFormat("Connection to {0}:{1} lost", this.host, this.port);
                this.OnConnectionLost();
            }
        }
    }
}
