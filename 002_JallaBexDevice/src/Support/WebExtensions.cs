using System.IO;
using System.Net;
using System.Text;

namespace JallaBex.Support
{
    /// <summary>
    /// Bodies of HTTP requests and responses for the log.
    /// </summary>
    public static class WebExtensions
    {
        /// <summary>
        /// A request's body is written to its stream and cannot be read back, so only its length is
        /// shown; null when it has none.
        /// </summary>
        public static string GetContent(this HttpWebRequest request)
        {
            return request.ContentLength > 0 ? string.Format("({0} bytes)", request.ContentLength) : null;
        }

        /// <summary>
        /// Reads the response's body from its stream in its charset, UTF-8 when it names none.
        /// </summary>
        public static string GetContent(this HttpWebResponse response)
        {
            var encoding = string.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet);

            using (var reader = new StreamReader(response.GetResponseStream(), encoding))
                return reader.ReadToEnd();
        }
    }
}
