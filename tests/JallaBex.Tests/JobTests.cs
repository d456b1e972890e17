using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JallaBex.API;
using JallaBex.Device.IO;
using JallaBex.Device.IO.Jetmix;
using JallaBex.Device.Manager;
using JallaBex.Events;
using Xunit;

namespace JallaBex.Tests
{
    /// <summary>
    /// The jobs of shared/JOBS.md, through the classes as Main joins them, against the stand-ins.
    /// </summary>
    public class JobTests : IDisposable
    {
        // Cards of stubs/Backend/data.json: 0A0B0C0D is 168496141 with 10.00, 0A0B0C0E has 1.00.
        private const string Shake = "{\"Base\":64,\"Consistency\":2,\"ExtraPulver\":false,\"Size\":1,\"Containers\":[{\"Number\":1,\"Flavor\":{\"Name\":\"Müsli\"},\"FillLevel\":50,\"ContainerMaxFillLevel\":100,\"ContainerPosition\":\"A\"}]}";

        private readonly int machinePort = StandIn.FreePort();
        private readonly string domain = "http://127.0.0.1:" + StandIn.FreePort();
        private StandIn backend;
        private StandIn machine;
        private DeviceManagerService deviceManager;

        private ISettingsService Settings(bool emergencyMode = false, string label = "jetmix-device")
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, JsonConvert.SerializeObject(new Settings
            {
                Id = 1, Label = label, Password = "s3cret", Domain = this.domain, EmergencyMode = emergencyMode,
                Jetmix = new[] { new JetmixSettings { Id = 1, Name = "Jetmix", RequestTimeout = 3000, Address = "127.0.0.1", Port = this.machinePort } }.ToList()
            }));
            return new SettingsService(path);
        }

        private void Start(bool emergencyMode = false, bool backendUp = true)
        {
            if (backendUp)
                this.backend = new StandIn("Backend", this.domain);
            this.machine = new StandIn("Jetmix", this.machinePort.ToString());
            var settingsService = this.Settings(emergencyMode);
            this.deviceManager = new DeviceManagerService(settingsService, new EventBroker(settingsService));
            this.deviceManager.Start();
            this.machine.WaitFor("connected");
        }

        private JObject Select(string id, string card, int reader = 0)
        {
            this.machine.Send("{\"Caption\":\"ProductSelectionRequest\",\"Id\":\"" + id + "\",\"CardNumber\":\"" + card + "\",\"Reader\":" + reader + ",\"Selection\":" + Shake + "}");
            return JObject.Parse(this.machine.WaitFor(id).Substring(3));
        }

        private void Vend(string id, int status)
        {
            this.machine.Send("{\"Caption\":\"ProductVendingRequest\",\"Id\":\"" + id + "\",\"CardNumber\":\"0A0B0C0D\",\"Reader\":0,\"ProductId\":\"102\",\"Status\":" + status + ",\"ProductDetails\":" + Shake + "}");
        }

        public void Dispose()
        {
            this.deviceManager?.Stop();
            this.machine?.Dispose();
            this.backend?.Dispose();
        }

        [Fact]
        public void StartOpensMachineOnceItIsUp()
        {
            var settingsService = this.Settings();
            this.deviceManager = new DeviceManagerService(settingsService, new EventBroker(settingsService));
            this.deviceManager.Start();
            System.Threading.Thread.Sleep(500);

            this.machine = new StandIn("Jetmix", this.machinePort.ToString());
            this.machine.WaitFor("connected");
        }

        [Fact]
        public void SelectionAllowsCardWithCreditAndRefusesOthers()
        {
            this.Start();

            var allowed = this.Select("00000000-0000-0000-0000-000000000001", "0A0B0C0D");
            Assert.True((bool)allowed["IsAllowed"]);
            Assert.Equal("102", (string)allowed["ProductId"]);
            Assert.Equal(3.5m, (decimal)allowed["ProductPrice"]);
            Assert.Contains("\"cardInformation\":\"168496141\"", this.backend.WaitFor("/selection"));

            var refused = this.Select("00000000-0000-0000-0000-000000000002", "0A0B0C0E");
            Assert.False((bool)refused["IsAllowed"]);
            Assert.Equal("Not enough credit", (string)refused["Message"]);

            // An unknown reader hands the raw number on.
            Assert.True((bool)this.Select("00000000-0000-0000-0000-000000000003", "168496141", 7)["IsAllowed"]);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UnreachableBackendFollowsEmergencyMode(bool emergencyMode)
        {
            this.Start(emergencyMode, false);

            var answer = this.Select("00000000-0000-0000-0000-000000000004", "0A0B0C0D");
            Assert.Equal(emergencyMode, (bool)answer["IsAllowed"]);
            if (!emergencyMode)
                Assert.Contains("emergency mode", (string)answer["Message"]);
        }

        [Fact]
        public void SuccessfulVendIsBookedAndAbortedIsNot()
        {
            this.Start();

            this.Vend("00000000-0000-0000-0000-000000000005", (int)VendingStatus.Aborted);
            Assert.Null(this.backend.Next("/usage", 1000));

            this.Vend("00000000-0000-0000-0000-000000000006", (int)VendingStatus.Successfull);
            var usage = this.backend.WaitFor("/usage");
            Assert.Contains("\"productVariantId\":102", usage);
            Assert.Contains("\"availableCash\":6.5", usage);
        }

        [Fact]
        public void MachineThatDropsIsReconnectedAndAnsweredOnce()
        {
            this.Start();
            this.machine.Dispose();
            this.machine = new StandIn("Jetmix", this.machinePort.ToString());
            this.machine.WaitFor("connected");

            Assert.True((bool)this.Select("00000000-0000-0000-0000-000000000007", "0A0B0C0D")["IsAllowed"]);
            Assert.Null(this.machine.Next("00000000-0000-0000-0000-000000000007", 1000));
        }

        [Fact]
        public void LoginSucceedsOnlyWithKnownAccount()
        {
            this.backend = new StandIn("Backend", this.domain);

            Assert.Equal(0, Program.Main(new[] { "login", "jetmix-device", "s3cret", this.domain }));
            Assert.Equal(1, Program.Main(new[] { "login", "jetmix-device", "wrong", this.domain }));
            Assert.True(new LoginService(this.Settings(), null).IsLoggedIn());
        }

        [Fact]
        public void IncompleteStoredCredentialsAreNotLoggedInWithoutNetworkCall()
        {
            this.backend = new StandIn("Backend", this.domain);

            Assert.False(new LoginService(this.Settings(label: null), null).IsLoggedIn());
            Assert.Null(this.backend.Next("/token", 500));
        }

        [Fact]
        public void HttpRequestCommandSendsBasicAuthorizationFromUrl()
        {
            var log = StandIn.CaptureLog();
            int port = StandIn.FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var received = listener.GetContextAsync().ContinueWith(task =>
            {
                var context = task.Result;
                var seen = context.Request.HttpMethod + " " + context.Request.RawUrl + " " + context.Request.Headers["Authorization"];
                context.Response.StatusCode = 204;
                context.Response.Close();
                return seen;
            });

            bool result = new ExecuteHttpRequestCommand(1, 1, "http://door:p%40ss@127.0.0.1:" + port + "/open?x=1", "PUT", 5000, 200).Execute();

            Assert.True(result);
            Assert.Equal("PUT /open?x=1 Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("door:p@ss")), received.Result);
            Assert.Contains(log.GetEvents(), e => e.Level == log4net.Core.Level.Error && e.ExceptionObject.Message.Contains("'204'"));
            Assert.Contains(log.GetEvents(), e => e.RenderedMessage.StartsWith(">> PUT /open?x=1") && e.RenderedMessage.Contains("Authorization: *****"));

            // An error status arrives as a WebException; once its response is released, the next
            // request goes over the same connection.
            var endPoints = new List<string>();
            for (int i = 0; i < 2; i++)
            {
                var answered = listener.GetContextAsync().ContinueWith(task =>
                {
                    var context = task.Result;
                    context.Response.StatusCode = 404;
                    context.Response.ContentLength64 = 4;
                    context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("gone"), 0, 4);
                    context.Response.Close();
                    return context.Request.RemoteEndPoint.ToString();
                });
                Assert.True(new ExecuteHttpRequestCommand(2, 1, "http://127.0.0.1:" + port + "/open", "GET", 5000, 200).Execute());
                endPoints.Add(answered.Result);
            }
            Assert.Equal(endPoints[0], endPoints[1]);
            listener.Stop();
        }

        [Fact]
        public void SendCompletesWithResponseOfMatchingRequestId()
        {
            this.machine = new StandIn("Jetmix", this.machinePort.ToString());
            var client = new JetmixClient("127.0.0.1", this.machinePort);
            client.Connect();

            var request = new StatusRequest();
            var handle = client.Send<JetmixClient.ProductVendingResponse>(request);
            Assert.Contains(request.Id.ToString(), this.machine.WaitFor("StatusRequest"));
            this.machine.Send("{\"Caption\":\"ProductSelectionResponse\",\"RequestId\":\"" + Guid.NewGuid() + "\",\"ProductId\":\"other\"}");
            this.machine.Send("{\"Caption\":\"ProductSelectionResponse\",\"RequestId\":\"" + request.Id + "\",\"ProductId\":\"mine\"}");

            Assert.Equal("mine", handle.WaitForResult().ProductId);
            Assert.Null(client.Send<JetmixClient.ProductVendingResponse>(new UnwritableRequest()).WaitForResult());
            client.Disconnect();
        }

        [JsonContract("StatusRequest")]
        private class StatusRequest : BaseClientRequest
        {
        }

        [JsonContract("UnwritableRequest")]
        private class UnwritableRequest : BaseClientRequest
        {
            public string Broken
            {
                get
                {
                    throw new InvalidOperationException("cannot be written");
                }
            }
        }
    }
}
