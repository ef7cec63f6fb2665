using System.IO;
using System.Net.Http;
using System.Text;

namespace TalroVia.Droid.Util
{
    public static class HttpUtil
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Blocking. An empty postData fetches with GET, otherwise the data is POSTed as a form.
        /// The whole body is read into memory; null on any failure.
        /// </summary>
        public static Stream GetStream(string url, string postData)
        {
            try
            {
                var res = string.IsNullOrEmpty(postData)
                    ? client.GetAsync(url).GetAwaiter().GetResult()
                    : client.PostAsync(url, new StringContent(postData, Encoding.UTF8, "application/x-www-form-urlencoded")).GetAwaiter().GetResult();
                if (!res.IsSuccessStatusCode)
                    return null;
                return new MemoryStream(res.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult());
            }
            catch
            {
                return null;
            }
        }
    }
}
