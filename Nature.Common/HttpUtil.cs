/*
 * Thin HTTP client helpers. Post URL-encodes the dictionary into a form body and writes it with an
 * exact length. Post and Get both finish in ReadText, which always decodes the body as UTF-8
 * whatever charset the server declares. Down returns the raw response bytes through WebClient.
 * Non-success status codes surface as WebException from GetResponse or DownloadData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace Nature.Common
{
    /// <summary>
    /// HTTP 请求的工具方法（UTF-8）。
    /// </summary>
    public class HttpUtil
    {
        /// <summary>
        /// 以表单（application/x-www-form-urlencoded）方式 POST，返回应答文本。
        /// </summary>
        public static string Post(string url, Dictionary<string, string> parameters)
        {
            // 100000 ms is 100 seconds.
            return Post(url, parameters, 100000);
        }

        /// <summary>
        /// 以表单方式 POST，timeout 为毫秒，返回应答文本。
        /// </summary>
        public static string Post(string url, Dictionary<string, string> parameters, int timeout)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in parameters)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }
                // Keys and values are encoded as UTF-8. For example, {"a":"x y","b":"中"} becomes
                // "a=x+y&b=%e4%b8%ad".
                sb.Append(HttpUtility.UrlEncode(kv.Key, Encoding.UTF8)).Append('=').Append(HttpUtility.UrlEncode(kv.Value, Encoding.UTF8));
            }
            byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            // Timeout bounds obtaining the request stream and the response; reading the body is
            // governed by the request's separate read/write timeout.
            request.Timeout = timeout;
            request.ContentType = "application/x-www-form-urlencoded; charset=utf-8";
            // The length is the byte count of the encoded body, not its character count, which
            // matters once non-ASCII text is present.
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return ReadText(request);
        }

        /// <summary>
        /// GET 请求，返回应答文本。
        /// </summary>
        public static string Get(string url)
        {
            return ReadText((HttpWebRequest)WebRequest.Create(url));
        }

        /// <summary>
        /// 下载文件内容。
        /// </summary>
        public static byte[] Down(string url)
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadData(url);
            }
        }

        private static string ReadText(HttpWebRequest request)
        {
            // Disposing the response releases the connection even when reading throws.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
