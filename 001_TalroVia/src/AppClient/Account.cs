using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace App.Api
{
    /// <summary>
    /// Token requests to the server's /token endpoint. On success the response's ReasonPhrase is
    /// the access token; on failure it is the error text.
    /// </summary>
    public class Account
    {
        static readonly HttpClient client = new HttpClient();
        readonly string baseUrl;
        readonly string token;

        public Account(string baseUrl, string token)
        {
            this.baseUrl = baseUrl;
            this.token = token;
        }

        /// <summary>
        /// Password grant; a and b are the client id and secret.
        /// </summary>
        public Task<HttpResponseMessage> GetAccessToken(string user, string pwd, string path = "/token?validcode=00", string a = "800", string b = "7788")
        {
            return PostToken(path, new Dictionary<string, string>
            {
                { "grant_type", "password" },
                { "username", user },
                { "password", pwd },
                { "client_id", a },
                { "client_secret", b }
            });
        }

        /// <summary>
        /// Guest token (client credentials grant).
        /// </summary>
        public Task<HttpResponseMessage> GetClientToken(string path = "/token", string a = "800", string b = "7788")
        {
            return PostToken(path, new Dictionary<string, string>
            {
                { "grant_type", "client_credentials" },
                { "client_id", a },
                { "client_secret", b }
            });
        }

        async Task<HttpResponseMessage> PostToken(string path, Dictionary<string, string> form)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, baseUrl.TrimEnd('/') + "/" + path.TrimStart('/'))
            {
                Content = new FormUrlEncodedContent(form)
            };
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = await client.SendAsync(request).ConfigureAwait(false);
            // A standard OAuth body ({"access_token"} / {"error_description"}) or a plain-text
            // error also ends up in ReasonPhrase, where the callers read it.
            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            string text = null;
            if (body.TrimStart().StartsWith("{"))
            {
                var json = JObject.Parse(body);
                text = (string)(response.IsSuccessStatusCode ? json["access_token"] : (json["error_description"] ?? json["error"]));
            }
            else if (!response.IsSuccessStatusCode)
                text = body;
            if (!string.IsNullOrEmpty(text))
                response.ReasonPhrase = text.Replace('\r', ' ').Replace('\n', ' ');
            return response;
        }
    }
}
