using System.Net.Http;
using System.Text;

namespace TalroVia.Droid.Util
{
    public static class HttpClientHelper
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Blocking POST of an XML body; returns the reply text. Failures throw.
        /// </summary>
        public static string PostXmlResponse(string url, string xml)
        {
            var res = client.PostAsync(url, new StringContent(xml, Encoding.UTF8, "text/xml")).GetAwaiter().GetResult();
            return res.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }
    }
}
