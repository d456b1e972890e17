/*
 * Speaks a framed JSON protocol over TCP, where each message is UTF-8 JSON between a 0x02 and a
 * 0x03 byte. Outgoing commands are serialized, framed and written, and a wait handle is parked
 * under the command Id until a response whose RequestId matches arrives. Incoming bytes collect in
 * a buffer, complete frames are cut out, and each is decoded on its own task, where the Caption
 * field picks one of the nested classes. Notifications go to handlers registered per exact type,
 * and responses complete the parked handle. Disconnect drops all registered handlers.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JallaBex.Support;
using JallaBex.Device.IO.Jetmix;

namespace JallaBex.Device.IO
{
    public class JetmixClient : TcpClient
    {
        public delegate void MessageHandler(BaseMessage message);
        public delegate void MessageHandler<T>(T message) where T : BaseMessage;

        /// <summary>
        /// JSON escapes control characters inside strings, and UTF-8 multibyte sequences use only
        /// bytes of 0x80 and up, so neither marker byte can appear inside a frame's text.
        /// </summary>
        private const byte START_OF_FRAME = 0x02;
        private const byte END_OF_FRAME = 0x03;

        private readonly Encoding encoding = Encoding.UTF8;
        private readonly JsonSerializerSettings serializeSettings;
        private readonly JsonSerializerSettings deserializeSettings;

        public JetmixClient(string host, int port)
            : base(host, port)
        {
            // Null properties are omitted on send, so a ProductPrice left null is simply absent
            // from the reply JSON.
            this.serializeSettings = new JsonSerializerSettings()
            {
                DateFormatString = "yyyy-MM-ddTHH:mm:ss",
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.None
            };

            // Unknown JSON fields are ignored, and nesting deeper than 20 levels makes
            // deserialization throw, which ProcessMessage logs and reports as a communication
            // error.
            this.deserializeSettings = new JsonSerializerSettings()
            {
                DateFormatString = "yyyy-MM-ddTHH:mm:ss",
                MissingMemberHandling = MissingMemberHandling.Ignore,
                MaxDepth = 20
            };
        }

        public override void Disconnect()
        {
            // Each wrapper added by RegisterReceiver is unsubscribed before the socket closes, so
            // a later registration starts from no handlers.
            listReceiver.ForEach(handler => MessageReceived -= handler);
            listReceiver.Clear();
            base.Disconnect();
        }

        public ResultWaitHandle<BaseResponse> Send(BaseCommand command)
        {
            return Send<BaseResponse>(command);
        }

        /// <summary>
        /// The handle is returned at once and completed later, by the response whose RequestId
        /// equals command.Id or, when writing fails, with no result; a null command or a closed
        /// connection throws instead.
        /// </summary>
        public ResultWaitHandle<T> Send<T>(BaseCommand command) where T : BaseResponse
        {
            var waitHandle = new ResultWaitHandle<T>();
            Send(command, waitHandle);
            return waitHandle;
        }

        private event MessageHandler MessageReceived;

        /// <summary>
        /// Handlers match the exact runtime type, so a handler for BaseCardNumberRequest never
        /// fires, because decoded messages are its concrete subclasses. The wrapper is kept in
        /// listReceiver so that Disconnect can remove it.
        /// </summary>
        public void RegisterReceiver<T>(MessageHandler<T>  handler) where T : BaseMessage
        {
            var receiver = new MessageHandler(m =>
            {
                if (m.GetType() == typeof(T))
                {
                    handler((T) m);
                }
            });
            this.MessageReceived += receiver;
            this.listReceiver.Add(receiver);
        }

        private readonly List<MessageHandler> listReceiver = new List<MessageHandler>();
        /// <summary>
        /// Pending sends keyed by command Id; an entry leaves when it is matched, when it is
        /// replaced, or when its write fails.
        /// </summary>
        private readonly Dictionary<Guid, ResultWaitHandle> requestHandler = new Dictionary<Guid, ResultWaitHandle>();
        /// <summary>
        /// Bytes received but not yet consumed; a frame split across reads waits here for its end
        /// marker.
        /// </summary>
        private readonly List<byte> buffer = new List<byte>();

        protected override void OnDataReceived(byte[] data)
        {
            try
            {
                this.buffer.AddRange(data);

                while (this.buffer.Contains(END_OF_FRAME) && this.buffer.Contains(START_OF_FRAME))
                {
                    // The markers are found in the bytes and only the frame between them is decoded.
                    int firstIndex = this.buffer.IndexOf(START_OF_FRAME) + 1;
                    // Example: bytes 02 'a' 'b' 'c' 03 give firstIndex 1 and secondIndex 4, so the
                    // three bytes at 1..3 decode to abc.
                    int secondIndex = this.buffer.IndexOf(END_OF_FRAME, firstIndex);

                    var currentMessage = this.encoding.GetString(this.buffer.ToArray(), firstIndex, secondIndex - firstIndex);

                    // Frames of two characters or fewer, such as an empty {}, are skipped but
                    // still removed below.
                    if (!string.IsNullOrEmpty(currentMessage) && currentMessage.Length > 2)
                    {
                        if (this.logger.IsVerboseEnabled())
                            this.logger.Verbose("<< " + currentMessage);

                        // Each frame runs on its own task, so two frames from one read may be
                        // processed concurrently or in either order; currentMessage is declared
                        // inside the loop, so each task keeps its own string.
                        Task.Factory.StartNew(() =>
                        {
                            this.ProcessMessage(currentMessage);
                        });
                    }

                    // Everything before the start marker is removed together with the whole frame;
                    // a trailing partial frame stays for the next read.
                    buffer.RemoveRange(0, secondIndex + 1);
                }
            }
            catch (Exception e)
            {
                this.logger.Error("Error processing raw data!", e);
                this.OnCommunicationError(e);
            }
        }

        private void ProcessMessage(string json)
        {
            try
            {
                var message = this.CreateMessageFromJson(json);

                if (message != null)
                {
                    if (message.IsNotification)
                    {
                        if (this.MessageReceived != null)
                            this.MessageReceived(message);
                    }
                    else
                    {
                        var response = message as BaseResponse;
                        ResultWaitHandle waitHandle;
                        // Remove returns and drops the pending handle in one step under the lock;
                        // a response with no pending Id leaves waitHandle null and is discarded.
                        lock (this.requestHandler)
                            requestHandler.Remove(response.RequestId, out waitHandle);

                        if (waitHandle != null)
                            waitHandle.Set(response);
                    }
                }
                else
                {
                    this.logger.WarnFormat("Unknown message: {0}", json);
                }
            }
            catch (Exception e)
            {
                this.logger.Error("Error processing message!", e);
                this.OnCommunicationError(e);
            }
        }

        private string CreateJsonFromCommand(BaseCommand command)
        {
            string raw = JsonConvert.SerializeObject(command, this.serializeSettings);
            return raw.Replace(Environment.NewLine, "");
        }

        private BaseMessage CreateMessageFromJson(string json)
        {
            // Caption selects the class: Caption ProductVendingRequest decodes to
            // EndOfVendRequest, and ProductSelectionRequest decodes to ProductVendingRequest, so
            // wire names and class names differ.
            var root = JObject.Parse(json);
            string caption = (string)root["Caption"];
            var type = typeof(JetmixClient).GetNestedTypeWithAttributeRecursive<JsonContractAttribute>(a => a.Name == caption, true);

            // When the result is not a BaseMessage, the cast yields null and ProcessMessage logs
            // the frame as unknown.
            return JsonConvert.DeserializeObject(json, type, this.deserializeSettings) as BaseMessage;
        }

        private void Send(BaseCommand command, ResultWaitHandle waitHandle)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            // A closed connection raises OnConnectionLost and throws to the caller rather than
            // completing the handle.
            if (!IsConnected)
            {
                this.OnConnectionLost();
                throw new InvalidOperationException("Not connected");
            }

            try
            {
                var raw = this.CreateJsonFromCommand(command);

                if (this.logger.IsVerboseEnabled())
                    this.logger.Verbose(">> " + raw);

                var frame = new List<byte>();
                frame.Add(START_OF_FRAME);
                frame.AddRange(this.encoding.GetBytes(raw));
                frame.Add(END_OF_FRAME);

                // Registered before writing so a fast reply finds its handle; an older handle
                // under the same Id is completed empty. Responses are matched on other tasks, so
                // every use of requestHandler takes its lock.
                lock (this.requestHandler)
                    requestHandler.Put(command.Id, waitHandle, oldValue => oldValue.Set());
                base.Write(frame.ToArray());
            }
            catch (Exception e)
            {
                // The finally completes the caller's handle with no result even if logging or
                // error reporting throws, so a waiter still gets an answer.
                try
                {
                    this.logger.Error("Error sending command", e);
                    lock (this.requestHandler)
                        this.requestHandler.Remove(command.Id);
                    this.OnCommunicationError(e);
                }
                finally
                {
                    waitHandle.Set();
                }
            }
        }

        /// <summary>
        /// Shared fields of machine requests that identify a card; Jetmix.ConvertCardNumber reads
        /// both.
        /// </summary>
        public abstract class BaseCardNumberRequest : BaseServerRequest
        {
            [JsonProperty(PropertyName = "CardNumber")]
            public string CardNumber { get; set; }

            [JsonProperty(PropertyName = "Reader")]
            public ReaderDeviceType Reader { get; set; }
        }

        /// <summary>
        /// The machine's selection request, arriving with Caption ProductSelectionRequest; Jetmix
        /// answers it with a ProductVendingResponse.
        /// </summary>
        [JsonContract("ProductSelectionRequest")]
        public class ProductVendingRequest : BaseCardNumberRequest
        {
            [JsonProperty(PropertyName = "Selection")]
            public Shake Selection { get; set; }
        }

        /// <summary>
        /// Reply to a selection: the wire field IsAllowed carries IsAuthorized and Message carries
        /// Text, and a null ProductPrice is omitted.
        /// </summary>
        [JsonContract("ProductSelectionResponse")]
        public class ProductVendingResponse : BaseResponse
        {
            [JsonProperty(PropertyName = "IsAllowed")]
            public bool IsAuthorized { get; set; }

            [JsonProperty(PropertyName = "ProductId")]
            public string ProductId { get; set; }

            [JsonProperty(PropertyName = "ProductPrice")]
            public decimal? ProductPrice { get; set; }

            [JsonProperty(PropertyName = "Message")]
            public string Text { get; set; }
        }

        /// <summary>
        /// The machine's end-of-vend report, arriving with Caption ProductVendingRequest; Jetmix
        /// parses ProductId as a long.
        /// </summary>
        [JsonContract("ProductVendingRequest")]
        public class EndOfVendRequest : BaseCardNumberRequest
        {
            [JsonProperty(PropertyName = "ProductId")]
            public string ProductId { get; set; }

            [JsonProperty(PropertyName = "ProductDetails")]
            public Shake ProductDetails { get; set; }

            [JsonProperty(PropertyName = "Status")]
            public VendingStatus Status { get; set; }
        }
    }
}
