/*
 * Connects the backend to a Jetmix shake machine through a JetmixClient. Open connects and
 * registers handlers for selection and end-of-vend requests; Close disconnects, which also drops
 * those handlers. A selection becomes a backend event, and the backend's answer or errors, or the
 * emergency-mode decision, become the ProductVendingResponse written back to the machine. A
 * successful end of vend becomes a usage event, and the conversion helpers map the shake and its
 * containers to backend DTOs.
 */
using JallaBex.API.Authorization;
using JallaBex.Device.API;
using JallaBex.Device.IO;
using JallaBex.Device.IO.Jetmix;
using JallaBex.Events;
using JallaBex.Rest;
using JallaBex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace JallaBex.Device.Manager
{
    public static class CWA
    {
        public class Jetmix : Device
        {
            private readonly JetmixClient client;
            private readonly List<JetmixClient.MessageHandler> listReceiver = new List<JetmixClient.MessageHandler>();

            public Jetmix(IDeviceManagerService deviceManagerService, ISettingsService settingsService, EventBroker eventBroker, long id, string name, int requestTimeout, string address, int port)
                : base(deviceManagerService, settingsService, eventBroker, id, name, requestTimeout)
            {
                this.client = new JetmixClient(address, port);
                // A lost socket is passed on to the device's own connection-lost handling.
                this.client.ConnectionLost += Client_ConnectionLost;
            }

            protected override void Open(bool reconnect)
            {
                // Handlers are added on every Open and removed only by JetmixClient.Disconnect,
                // which Close calls when the client is connected.
                if (!this.client.IsConnected)
                    this.client.Connect();

                this.RegisterReceiver();
                base.Open(reconnect);
            }

            protected override void Close(bool reconnect)
            {
                if (this.client.IsConnected)
                    this.client.Disconnect();

                base.Close(reconnect);
            }

            private void RegisterReceiver()
            {
                this.client.RegisterReceiver<JetmixClient.ProductVendingRequest>(this.Jetmix_ProductVending);
                this.client.RegisterReceiver<JetmixClient.EndOfVendRequest>(this.Jetmix_VendingEnded);
            }

            private void Client_ConnectionLost(object sender, EventArgs args)
            {
                this.OnConnectionLost();
            }

            private async void Jetmix_ProductVending(JetmixClient.ProductVendingRequest request)
            {
                var cardInformation = this.ConvertCardNumber(request);
                this.logger.DebugFormat("Requested vending for card '{0}' and product '{1}'", request.CardNumber, request.Selection.ToString());

                // The reply is filled in by the success or error callback and written only after
                // SendEventAsync completes.
                var result = new JetmixClient.ProductVendingResponse()
                {
                    RequestId = request.Id
                };

                await this.SendEventAsync<ProductSelectionResponseDto>(new ProductSelectionRequestDto()
                {
                    CardInformation = cardInformation,
                    CardType = CardType.Jetmix,
                    Selection = ConvertShake(request.Selection),
                },
                response =>
                {
                    result.IsAuthorized = response.IsAuthorized;
                    // Text is never null on this path, so Message is always written; ProductId and
                    // ProductPrice are set only when authorized and are otherwise omitted.
                    result.Text = response.Text ?? "";

                    if (result.IsAuthorized)
                    {
                        // ProductId is a long?, and Nullable.ToString gives an empty string when
                        // there is no value, so an authorization without an id sends ProductId as
                        // an empty string.
                        result.ProductId = response.ProductId.ToString();
                        result.ProductPrice = response.ProductPrice;
                    }
                },
                errors =>
                {
                    // messages is lazy and enumerated twice, once for logging and once for the
                    // joined text; two errors A and B give Text "A B".
                    var messages = errors.Select(e => e.Message);
                    messages.ForEach(message => this.logger.Error(message));

                    if (this.IsHandledByEmergencyMode(errors))
                    {
                        // No product id or price is set on this path, so both are left out of the
                        // reply; Text gets the fallback only when emergency mode refuses.
                        result.IsAuthorized = this.HandleEmergencyMode();

                        if (!result.IsAuthorized)
                            result.Text = Resources.Strings.ErrormessageDeviceManagerEmergencyModeFallback;
                    }
                    else
                    {
                        result.IsAuthorized = false;
                        result.Text = string.Join(" ", messages);
                    }
                });

                // The wait handle that Send returns is ignored here.
                this.client.Send(result);
            }

            private async void Jetmix_VendingEnded(JetmixClient.EndOfVendRequest request)
            {
                var cardInformation = this.ConvertCardNumber(request);
                this.logger.DebugFormat("Vending ended for card '{0}' and product '{1}' with status: '{2}'", cardInformation, request.ProductId, request.Status);

                // Aborted and Error ends are only logged; only a successful vend reports usage.
                if (request.Status == VendingStatus.Successfull)
                {
                    // ProductId must parse as a long, as the selection reply's
                    // ProductId.ToString() output does; otherwise long.Parse throws.
                    await this.SendEventAsync(new ProductUsageRequestDto()
                    {
                        CardInformation = cardInformation,
                        CardType = CardType.Jetmix,
                        ProductId = long.Parse(request.ProductId),
                        ProductDetails = ConvertShake(request.ProductDetails)
                    },
                    errors =>
                    {
                        errors.ForEach(e => this.logger.Error(e.Message));
                    });
                }
            }

            private string ConvertCardNumber(JetmixClient.BaseCardNumberRequest request)
            {
                // We have tried analyzing the first 8 bytes from the reader but in most cases we got the
                // right number in reverse order. The Elatec TWN4 Multi Reader is operating in HID mode
                // and is supposed to report the serial number and not the content of the primary sector.
                if (request.Reader == ReaderDeviceType.ElatecTWN4)
                    return BigEndianConverter.ToDecimalString(request.CardNumber, false);

                // Any other Reader value passes the raw card number through unchanged after a
                // warning.
                this.logger.WarnFormat("Unknown reader '{0}'", request.Reader);
                return request.CardNumber;
            }

            #region Entitiy Conversion

            /// <summary>
            /// Flavor must be set. FillPercentage is a fraction, not a percent: 250 of 1000 gives
            /// 0.25, and because the division is done in double, a maximum of 0 gives Infinity, or
            /// NaN when both values are 0.
            /// </summary>
            private static JetmixContainer ConvertContainer(Container container)
            {
                return new JetmixContainer()
                {
                    Id = container.Id,
                    Name = container.Position,
                    FillPercentage = container.CurrentFillLevel / (double)container.MaximumFillLevel,
                    Flavor = container.Flavor.Name
                };
            }

            /// <summary>
            /// Maps between enums by member name, ignoring case and numeric values, so
            /// ShakeBase.Milk (0x40) becomes JetmixShakeBase.Milk whatever its number. An undefined
            /// input value has no name, so Enum.Parse receives null and throws; a name missing from
            /// TResult also throws.
            /// </summary>
            private static TResult ConvertEnum<T, TResult>(T input)
            {
                return (TResult) Enum.Parse(typeof(TResult), Enum.GetName(typeof(T), input), true);
            }

            /// <summary>
            /// Containers must not be null; each one goes through ConvertContainer.
            /// </summary>
            private static JetmixShakeDto ConvertShake(Shake shake)
            {
                return new JetmixShakeDto()
                {
                    Base = ConvertEnum<ShakeBase, JetmixShakeBase>(shake.Base),
                    Containers = shake.Containers.Select(c => ConvertContainer(c)).ToList(),
                    Consistency = ConvertEnum<ShakeConsistency, JetmixShakeConsistency>(shake.Consistency),
                    Size = ConvertEnum<ShakeSize, JetmixShakeSize>(shake.Size),
                    ExtraPulver = shake.ExtraPulver
                };
            }
            #endregion

            #region DTO Definitions
            /// <summary>
            /// Selection event for the backend; the card fields come from
            /// CardIdentificationEventDto, and Url names the selection endpoint path.
            /// </summary>
            [DataContract]
            private class ProductSelectionRequestDto : CardIdentificationEventDto
            {
                [DataMember(Name = "selection")]
                public JetmixShakeDto Selection { get; set; }

                public override string Url => "/rest-api/device/jetmix/selection";
            }

            /// <summary>
            /// Backend answer to a selection; AvailableMoney is not copied into the machine's
            /// reply.
            /// </summary>
            [DataContract]
            private class ProductSelectionResponseDto
            {
                /// <summary>
                /// Indicates whether the authorization for the card in question was successful or not. 
                /// </summary>
                [DataMember(Name = "isAuthorized")]
                public bool IsAuthorized { get; set; }
                /// <summary>
                /// Available money on the card in question
                /// </summary>
                [DataMember(Name = "availableCash")]
                public decimal? AvailableMoney { get; set; }
                /// <summary>
                /// Returning the product Id
                /// </summary>
                [DataMember(Name = "productVariantId")]
                public long? ProductId { get; set; }
                /// <summary>
                /// Returning the product price
                /// </summary>
                [DataMember(Name = "productPrice")]
                public decimal? ProductPrice { get; set; }
                /// <summary>
                /// Text to be displayed on the device if authorization is denied (cashless product)
                /// </summary>
                [DataMember(Name = "text")]
                public string Text { get; set; }
            }
            /// <summary>
            /// Usage event sent after a successful vend; ProductId is a plain long here, unlike the
            /// nullable one in the selection answer.
            /// </summary>
            [DataContract]
            private class ProductUsageRequestDto : CardIdentificationEventDto
            {
                [DataMember(Name = "productVariantId")]
                public long ProductId { get; set; }

                [DataMember(Name = "selection")]
                public JetmixShakeDto ProductDetails { get; set; }

                public override string Url => "/rest-api/device/jetmix/usage";
            }

            #endregion
        }
    }
}
