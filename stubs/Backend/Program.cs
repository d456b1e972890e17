// STAND-IN for the JallaBex backend server, which cannot be had here. It serves the three calls
// that the device manager makes, over HTTP on the address given on its command line, and computes
// every answer from data.json beside it (accounts, cards with their credit, a product variant and
// price per shake size). Credit changes are kept in memory only. It prints each request it handled.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JallaBex.Stubs.Backend
{
    public static class Program
    {
        private static JObject data;

        public static void Main(string[] args)
        {
            string domain = args.Length > 0 ? args[0].TrimEnd('/') : "http://127.0.0.1:5080";
            data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));

            var listener = new HttpListener();
            listener.Prefixes.Add(domain + "/");
            listener.Start();
            Console.WriteLine("Backend stand-in listening on " + domain);

            while (true)
            {
                var context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                int status = 200;
                JObject answer;

                try
                {
                    answer = Handle(context.Request, body.Length > 0 ? JObject.Parse(body) : new JObject(), ref status);
                }
                catch (Exception e)
                {
                    status = 400;
                    answer = new JObject { ["text"] = e.Message };
                }

                string text = status == 200 ? answer.ToString(Formatting.None) : (string)answer["text"];
                Console.WriteLine("{0} {1} {2} -> {3} {4}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, body, status, text);

                var bytes = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = status;
                context.Response.ContentType = status == 200 ? "application/json" : "text/plain";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static JObject Handle(HttpListenerRequest request, JObject body, ref int status)
        {
            string path = request.Url.AbsolutePath;

            if (request.HttpMethod == "POST" && path == "/rest-api/device/token")
            {
                if (FindAccount((string)body["label"], (string)body["password"]) == null)
                    return Refuse(401, "Unknown account or wrong password", ref status);
                return new JObject { ["token"] = Guid.NewGuid().ToString("N") };
            }

            if (request.HttpMethod != "POST" || !path.StartsWith("/rest-api/device/jetmix/"))
                return Refuse(404, "Not found", ref status);

            var credentials = Encoding.UTF8.GetString(Convert.FromBase64String((request.Headers["Authorization"] ?? "Basic ").Substring(6))).Split(':', 2);
            if (credentials.Length != 2 || FindAccount(credentials[0], credentials[1]) == null)
                return Refuse(401, "Unknown account or wrong password", ref status);

            var card = data["cards"].FirstOrDefault(c => (string)c["number"] == (string)body["cardInformation"]);

            if (path == "/rest-api/device/jetmix/selection")
            {
                var product = data["products"].FirstOrDefault(p => (int)p["size"] == (int)body["selection"]["size"]);
                if (card == null || product == null)
                    return new JObject { ["isAuthorized"] = false, ["text"] = card == null ? "Unknown card" : "Unknown shake size" };
                if ((decimal)card["credit"] < (decimal)product["price"])
                    return new JObject { ["isAuthorized"] = false, ["availableCash"] = card["credit"], ["text"] = "Not enough credit" };

                return new JObject
                {
                    ["isAuthorized"] = true,
                    ["productVariantId"] = product["variantId"],
                    ["productPrice"] = product["price"],
                    ["availableCash"] = card["credit"]
                };
            }

            if (path == "/rest-api/device/jetmix/usage")
            {
                var product = data["products"].FirstOrDefault(p => (long)p["variantId"] == (long)body["productVariantId"]);
                if (card == null || product == null)
                    return Refuse(404, card == null ? "Unknown card" : "Unknown product variant", ref status);

                card["credit"] = (decimal)card["credit"] - (decimal)product["price"];
                return new JObject { ["availableCash"] = card["credit"] };
            }

            return Refuse(404, "Not found", ref status);
        }

        private static JToken FindAccount(string label, string password)
        {
            return data["accounts"].FirstOrDefault(a => (string)a["label"] == label && (string)a["password"] == password);
        }

        private static JObject Refuse(int code, string text, ref int status)
        {
            status = code;
            return new JObject { ["text"] = text };
        }
    }
}
