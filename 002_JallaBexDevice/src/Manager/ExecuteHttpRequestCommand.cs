/*
 * Performs one configured HTTP call as a device command and reports success whatever the outcome.
 * CreateRequest turns user info in the URL into a Basic Authorization header and sets the method
 * and timeout; Execute sends the request, compares the status with the expected one and logs any
 * failure. With verbose logging on, the request and response are written to the log with the
 * Authorization value masked.
 */
using System;
using System.Net;
using System.Text;
using log4net;
using JallaBex.Support;

namespace JallaBex.Device.Manager
{
    [Obsolete("Replaced by HttpRelayDevice")]
    public class ExecuteHttpRequestCommand : Command
    {
        private readonly string url;
        private readonly string method;
        private readonly int expectedStatus;
        /// <summary>
        /// Milliseconds, as HttpWebRequest.Timeout uses them: 5000 waits five seconds.
        /// </summary>
        private readonly int timeout;

        public ExecuteHttpRequestCommand(long id, long optlock, string url, string method, int timeout, int expectedStatus)
            : base(id, optlock)
        {
            this.url = url;
            this.method = method;
            this.expectedStatus = expectedStatus;
            this.timeout = timeout;
        }

        public override bool Execute()
        {
            try
            {
                var request = this.CreateRequest();
                if (this.logger.IsVerboseEnabled())
                    LogRequest(request);

                // GetResponse throws WebException for error statuses such as 404, so those go to
                // the catch and are logged rather than compared with expectedStatus.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    if (this.logger.IsVerboseEnabled())
                        LogResponse(response);

                    int status = (int)response.StatusCode;
                    // A mismatched status is turned into an exception only so that the catch below
                    // logs it.
                    if (status != this.expectedStatus)
                        throw new Exception(string.Format("The server returned status code '{0}' when status code '{1}' was expected.", status, this.expectedStatus));
                }
            }
            catch (Exception e)
            {
                // A WebException holds the error response and its connection until disposed.
                var webException = e as WebException;
                if (webException != null && webException.Response != null)
                    webException.Response.Dispose();

                this.logger.Error("Error executing command!", e);
            }

            // There is no response from this command and therefore we always succeed.
            return true;
        }

        private HttpWebRequest CreateRequest()
        {
            var uriBuilder = new UriBuilder(this.url);
            string authorizationHeader = null;

            // Credentials in the URL's user info are unescaped (a%20b becomes a b), joined as
            // user:password, UTF-8 encoded and Base64-encoded for Basic auth, then cleared from
            // the URI so they are not sent in it.
            if (!string.IsNullOrEmpty(uriBuilder.UserName))
            {
                var userNamePasswordStr = string.Format("{0}:{1}",
                    Uri.UnescapeDataString(uriBuilder.UserName),
                    Uri.UnescapeDataString(uriBuilder.Password));

                authorizationHeader = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userNamePasswordStr));
                uriBuilder.UserName = null;
                uriBuilder.Password = null;
            }

            // The url must use http or https, because only those schemes yield an HttpWebRequest
            // from this cast.
            var request = WebRequest.Create(uriBuilder.Uri) as HttpWebRequest;

            if (authorizationHeader != null)
                request.Headers.Add("Authorization", authorizationHeader);

            request.Method = this.method;
            request.Timeout = this.timeout;

            return request;
        }

        private void LogRequest(HttpWebRequest request)
        {
            var uri = request.RequestUri;
            var builder = new StringBuilder();

            builder.AppendLine(">> " + request.Method + " " + uri.PathAndQuery);
            builder.AppendLine("Host: " + uri.Host);

            if (request.Headers.Count > 0)
            {
                request.Headers.AllKeys.ForEach(key =>
                {
                    // The Authorization value is masked so the Base64 credentials never reach the
                    // log.
                    builder.AppendLine(key + ": " + (key == "Authorization" ? "*****" : request.Headers[key]));
                });
            }

            var content = request.GetContent();

            if (!string.IsNullOrEmpty(content))
                builder.AppendLine().Append(content);

            this.logger.Verbose(builder.ToString());
        }

        private void LogResponse(HttpWebResponse response)
        {
            var builder = new StringBuilder();

            builder.AppendLine("<< " + ((int)response.StatusCode) + " " + response.StatusDescription);

            if (response.Headers.Count > 0)
            {
                response.Headers.AllKeys.ForEach(key =>
                {
                    builder.AppendLine(key + ": " + response.Headers[key]);
                });
            }

            string content = response.GetContent();

            if (!string.IsNullOrEmpty(content))
                builder.AppendLine().Append(content);

            this.logger.Verbose(builder.ToString());
        }
    }
}
