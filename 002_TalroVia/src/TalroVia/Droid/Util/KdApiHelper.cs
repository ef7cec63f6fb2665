using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace TalroVia.Droid.Util
{
    /// <summary>
    /// Parcel-tracking client. Requests are form posts: RequestData (JSON), EBusinessID,
    /// RequestType, DataSign = Base64(md5hex(RequestData + AppKey)), DataType 2 (JSON reply).
    /// </summary>
    public static class KdApiHelper
    {
        const string EBusinessID = "YOUR_KD_EBUSINESS_ID";
        const string AppKey = "YOUR_KD_APP_KEY";
        static readonly HttpClient client = new HttpClient();

        static string ApiUrl
        {
            get { return Environment.GetEnvironmentVariable("TALROVIA_KDAPIURL") ?? "http://api.kdniao.com"; }
        }

        /// <summary>
        /// Subscribes to tracking pushes for one parcel (RequestType 1008); reply shaped as SubResult.
        /// </summary>
        public static string SubExpress(string shipperCode, string logisticCode)
        {
            return Post("/api/dist", "1008", JsonConvert.SerializeObject(new { ShipperCode = shipperCode, LogisticCode = logisticCode }));
        }

        /// <summary>
        /// Finds the candidate carriers of a tracking number (RequestType 2002); reply shaped as IdentifyResult.
        /// </summary>
        public static string IdentifyExpress(string logisticCode)
        {
            return Post("/Ebusiness/EbusinessOrderHandle.aspx", "2002", JsonConvert.SerializeObject(new { LogisticCode = logisticCode }));
        }

        static string Post(string path, string requestType, string requestData)
        {
            var form = new Dictionary<string, string>
            {
                { "RequestData", requestData },
                { "EBusinessID", EBusinessID },
                { "RequestType", requestType },
                { "DataSign", Sign(requestData) },
                { "DataType", "2" },
            };
            var res = client.PostAsync(ApiUrl.TrimEnd('/') + path, new FormUrlEncodedContent(form)).GetAwaiter().GetResult();
            return res.Content.ReadAsStringAsync().GetAwaiter().GetResult();
        }

        static string Sign(string content)
        {
            using (var md5 = MD5.Create())
            {
                var hex = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(content + AppKey))).Replace("-", "").ToLower();
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(hex));
            }
        }
    }
}
