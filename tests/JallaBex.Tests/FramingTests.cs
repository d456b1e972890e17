using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using JallaBex.Device.IO;
using Xunit;

namespace JallaBex.Tests
{
    /// <summary>
    /// How JetmixClient cuts what it reads into frames.
    /// </summary>
    public class FramingTests
    {
        private class FeedClient : JetmixClient
        {
            public FeedClient() : base("127.0.0.1", 1)
            {
            }

            public void Feed(string text)
            {
                this.OnDataReceived(Encoding.UTF8.GetBytes(text));
            }
        }

        private static string Frame(string productId, string flavor)
        {
            return "\u0002{\"Caption\":\"ProductVendingRequest\",\"ProductId\":\"" + productId + "\",\"ProductDetails\":{\"Containers\":[{\"Flavor\":{\"Name\":\"" + flavor + "\"}}]}}\u0003";
        }

        [Fact]
        public void FramesAreCutByBytesAcrossReads()
        {
            var log = StandIn.CaptureLog();
            var client = new FeedClient();
            var received = new BlockingCollection<JetmixClient.EndOfVendRequest>();
            client.RegisterReceiver<JetmixClient.EndOfVendRequest>(received.Add);

            // Two frames in one read, the first with a multi-byte character, then one frame in two.
            client.Feed(Frame("1", "Müsli") + Frame("2", "Vanilla"));
            var third = Frame("3", "Schoko");
            client.Feed(third.Substring(0, 20));
            client.Feed(third.Substring(20) + "\u0002{\"Caption\":\"Unknown\"}\u0003");

            var messages = Enumerable.Range(0, 3).Select(i =>
            {
                JetmixClient.EndOfVendRequest message;
                Assert.True(received.TryTake(out message, 5000));
                return message;
            }).ToDictionary(m => m.ProductId);
            Assert.Equal("Müsli", messages["1"].ProductDetails.Containers[0].Flavor.Name);
            Assert.Equal(new[] { "1", "2", "3" }, messages.Keys.OrderBy(k => k));

            System.Threading.SpinWait.SpinUntil(() => log.GetEvents().Any(e => e.RenderedMessage.StartsWith("Unknown message")), 5000);
            Assert.DoesNotContain(log.GetEvents(), e => e.Level == log4net.Core.Level.Error);
            Assert.Contains(log.GetEvents(), e => e.RenderedMessage.Contains("Unknown message"));
        }
    }
}
