using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using JallaBex.Device.Manager;
using JallaBex.Rest;

namespace JallaBex.Events
{
    /// <summary>
    /// Carries device events to the backend as JSON posts, authenticated with the stored account.
    /// </summary>
    public class EventBroker
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(EventBroker));

        private readonly ISettingsService settingsService;

        public EventBroker(ISettingsService settingsService)
        {
            this.settingsService = settingsService;
        }

        /// <summary>
        /// Posts the event to the domain plus its Url; a 2xx answer goes to onSuccess read as T,
        /// anything else to onErrors. The returned task never fails.
        /// </summary>
        public async Task SendAsync<T>(CardIdentificationEventDto request, int timeout, Action<T> onSuccess, Action<IEnumerable<EventError>> onErrors)
        {
            EventError error;

            try
            {
                var settings = this.settingsService.Load();
                var options = new RestClientOptions(settings.Domain)
                {
                    Authenticator = new HttpBasicAuthenticator(settings.Label, settings.Password),
                    Timeout = TimeSpan.FromMilliseconds(timeout)
                };

                using (var client = new RestClient(options))
                {
                    // Newtonsoft keeps the DataContract / DataMember names.
                    var restRequest = new RestRequest(request.Url, Method.Post)
                        .AddStringBody(JsonConvert.SerializeObject(request), DataFormat.Json);
                    var response = await client.ExecuteAsync(restRequest);

                    if (response.IsSuccessful)
                    {
                        if (onSuccess != null)
                            onSuccess(JsonConvert.DeserializeObject<T>(response.Content));
                        return;
                    }

                    // No answer, a time-out or a 5xx status means the backend could not be reached.
                    int status = (int)response.StatusCode;
                    string message = string.IsNullOrEmpty(response.Content)
                        ? string.Format("POST {0} failed: {1}", request.Url, response.ErrorMessage ?? response.StatusDescription)
                        : response.Content;
                    error = new EventError(message, status == 0 || status >= 500);
                }
            }
            catch (Exception e)
            {
                error = new EventError(string.Format("POST {0} failed: {1}", request.Url, e.Message), false);
            }

            try
            {
                onErrors(new[] { error });
            }
            catch (Exception e)
            {
                logger.Error("Error handling the errors of POST " + request.Url, e);
            }
        }
    }
}
