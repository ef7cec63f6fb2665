using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace AppClient
{
    /// <summary>
    /// Calls the app's server at baseUrl with "Authorization: Bearer token".
    /// </summary>
    public class ApiBase
    {
        static readonly HttpClient client = new HttpClient();
        protected readonly string baseUrl;
        protected readonly string token;

        public ApiBase(string baseUrl, string token)
        {
            this.baseUrl = baseUrl;
            this.token = token;
        }

        /// <summary>
        /// GET (isGet) or POST body as JSON. Item1 is the error text (null on success), Item2 the
        /// reply as T; for T = string the raw body.
        /// </summary>
        public async Task<Tuple<string, T>> Do<T>(string url, bool isGet = true, object body = null)
        {
            var request = new HttpRequestMessage(isGet ? HttpMethod.Get : HttpMethod.Post, MakeUri(BuildUrl(url)));
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            if (!isGet)
                request.Content = new StringContent(body == null ? "" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

            using (var response = await client.SendAsync(request).ConfigureAwait(false))
            {
                var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                string error = null;
                if (!response.IsSuccessStatusCode)
                    error = string.IsNullOrEmpty(text) ? response.ReasonPhrase : text;
                if (typeof(T) == typeof(string))
                    return Tuple.Create(error, (T)(object)text);
                if (error != null || string.IsNullOrWhiteSpace(text))
                    return Tuple.Create(error, default(T));
                return Tuple.Create(error, JsonConvert.DeserializeObject<T>(text));
            }
        }

        /// <summary>
        /// Lets a subclass add query values.
        /// </summary>
        protected virtual string BuildUrl(string url)
        {
            return url;
        }

        Uri MakeUri(string url)
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                return new Uri(url);
            return new Uri(baseUrl.TrimEnd('/') + "/" + url.TrimStart('/'));
        }
    }
}
