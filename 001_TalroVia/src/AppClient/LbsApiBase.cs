using System.Text.RegularExpressions;

namespace AppClient
{
    /// <summary>
    /// ApiBase for paged lists: Page is sent as "page" unless the URL names it already.
    /// </summary>
    public class LbsApiBase : ApiBase
    {
        public int Page { get; set; }

        public LbsApiBase(string baseUrl, string token) : base(baseUrl, token)
        {
        }

        protected override string BuildUrl(string url)
        {
            if (Regex.IsMatch(url, @"[?&]page=", RegexOptions.IgnoreCase))
                return url;
            return url + (url.Contains("?") ? "&" : "?") + "page=" + Page;
        }
    }
}
