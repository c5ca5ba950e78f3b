using System;
using System.Net;
using System.Text;

namespace IxdeNia.Helpers.Context
{
    /// <summary>
    /// 第二个 Http 客户端（WebClient），第一个客户端无回复时使用。验证码请求超时返回 "NULL"。
    /// </summary>
    public class NewHttpHelperBase
    {
        private const int TimeoutMs = 20000;

        public string NewGetProduct(string url, string param)
        {
            string body;
            Download(url, param, null, out body);
            return HttpHelperBase.ReadProductData(body);
        }

        public string NewGetVerifyCode(string url, string param)
        {
            string body;
            return Download(url, param, null, out body) == WebExceptionStatus.Timeout ? "NULL" : body;
        }

        public string NewGetPayYesOrderDetail(string url, string token, string param)
        {
            string body;
            Download(url, param, token, out body);
            return body;
        }

        private WebExceptionStatus Download(string url, string param, string token, out string body)
        {
            body = "";
            try
            {
                using (TimeoutWebClient client = new TimeoutWebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers.Add("lang", "zh-cn");
                    if (!string.IsNullOrEmpty(token))
                    {
                        client.Headers.Add("token", token);
                    }
                    body = client.DownloadString(string.IsNullOrEmpty(param) ? url : url + "?" + param);
                    return WebExceptionStatus.Success;
                }
            }
            catch (WebException ex)
            {
                AidedBase.LogProt?.Error("NewHttpHelperBase " + url, ex);
                return ex.Status;
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("NewHttpHelperBase " + url, ex);
                return WebExceptionStatus.UnknownError;
            }
        }

        private class TimeoutWebClient : WebClient
        {
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest request = base.GetWebRequest(address);
                request.Timeout = TimeoutMs;
                return request;
            }
        }
    }
}
