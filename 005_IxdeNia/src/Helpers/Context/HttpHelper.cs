using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace IxdeNia.Helpers.Context
{
    /// <summary>
    /// 联想收银台接口的 Http 客户端：返回回复正文（包括非 2xx 的正文），网络失败时抛出异常
    /// </summary>
    public class HttpHelper
    {
        private const int TimeoutMs = 15000;

        public static HttpHelper Instance { get; } = new HttpHelper();

        private HttpHelper()
        {
        }

        public string Get(string url, Dictionary<string, string> headers)
        {
            return Send(CreateRequest("GET", url, headers), null);
        }

        public string PostJson(string url, Dictionary<string, object> jsonBody, Dictionary<string, string> headers)
        {
            HttpWebRequest request = CreateRequest("POST", url, headers);
            request.ContentType = "application/json; charset=utf-8";
            return Send(request, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(jsonBody)));
        }

        private static HttpWebRequest CreateRequest(string method, string url, Dictionary<string, string> headers)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = TimeoutMs;
            request.ReadWriteTimeout = TimeoutMs;
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> header in headers)
                {
                    request.Headers[header.Key] = header.Value;
                }
            }
            return request;
        }

        private static string Send(HttpWebRequest request, byte[] body)
        {
            if (body != null)
            {
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    return Read(response);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                using (ex.Response)
                {
                    return Read(ex.Response);
                }
            }
        }

        private static string Read(WebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
