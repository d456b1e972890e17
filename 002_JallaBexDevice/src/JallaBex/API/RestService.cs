using System;
using System.Net;
using System.Security;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using JallaBex.Device.Manager;
using JallaBex.Events;
using JallaBex.Support;

namespace JallaBex.API
{
    /// <summary>
    /// Base of the services that talk to the backend over REST.
    /// </summary>
    public abstract class RestService
    {
        private const string TOKEN_URL = "/rest-api/device/token";

        protected readonly ILog logger;
        protected readonly ISettingsService settingsService;
        protected readonly EventBroker eventBroker;

        protected RestService(ISettingsService settingsService, EventBroker eventBroker)
        {
            this.logger = LogManager.GetLogger(this.GetType());
            this.settingsService = settingsService;
            this.eventBroker = eventBroker;
        }

        /// <summary>
        /// A client whose base URL is the backend's domain.
        /// </summary>
        protected RestClient CreateClient(string domain)
        {
            return new RestClient(domain);
        }

        /// <summary>
        /// Asks the backend for a token with these credentials; an id of -1 stands for credentials
        /// that are not yet stored. The handle is completed with the token, or with null when the
        /// backend refuses or cannot be reached.
        /// </summary>
        protected ResultWaitHandle<string> RefreshToken(RestClient client, long id, string label, SecureString password)
        {
            var waitHandle = new ResultWaitHandle<string>();
            var body = JsonConvert.SerializeObject(new { id = id, label = label, password = new NetworkCredential(string.Empty, password).Password });
            var request = new RestRequest(TOKEN_URL, Method.Post).AddStringBody(body, DataFormat.Json);

            client.ExecuteAsync(request).ContinueWith(task =>
            {
                string token = null;

                try
                {
                    var response = task.Result;
                    if (response.IsSuccessful)
                        token = (string)JObject.Parse(response.Content)["token"];
                    else
                        this.logger.WarnFormat("Token refused for '{0}': {1} {2}", label, (int)response.StatusCode, response.ErrorMessage ?? response.Content);
                }
                catch (Exception e)
                {
                    this.logger.Error("Error refreshing the token for '" + label + "'", e);
                }
                finally
                {
                    waitHandle.Set(token);
                }
            });

            return waitHandle;
        }
    }
}
