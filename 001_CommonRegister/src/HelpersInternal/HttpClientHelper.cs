/*
 * Sends JSON requests to the account server and turns the replies into a numeric result plus typed
 * data. Post<T>, Get<T> and GetInfo all go through Request. Request serializes the body, joins the
 * path to NewRegisterBuyHelper.AccountDomain, and tries HttpWebRequest first. If that yields no
 * text, it falls back to CommonUrlAction's request functions. GetData then reads the reply
 * envelope and decrypts its data when it can, and the envelope code is mapped by
 * ConvertHelper.ConvertHttpCode. Failures come back as codes, not exceptions.
 */
using CommonRegister.Enums;
using CommonRegister.Helpers;
using CommonRegister.Models.HttpJsons;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace CommonRegister.HelpersInternal
{
    internal class HttpClientHelper
    {
        /// <summary>
        /// Runs once, before the class is first used. It sets TLS 1.2 for every ServicePointManager
        /// connection in the process, not only these requests.
        /// </summary>
        static HttpClientHelper()
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// Removes one trailing slash from the base and makes sure the path starts with one. So
        /// "host/" plus "api/login" and "host" plus "/api/login" both give "host/api/login".
        /// </summary>
        public static string CombineUrl(string baseurl, string site)
        {
            if (!string.IsNullOrWhiteSpace(baseurl) && baseurl.EndsWith("/"))
            {
                baseurl = baseurl.Substring(0, baseurl.Length - 1);
            }
            if (!site.StartsWith("/"))
            {
                site = "/" + site;
            }
            return baseurl + site;
        }

        /// <summary>
        /// Thin wrappers that fix the HTTP method. Their signature matches the actRequest delegate
        /// that Request takes.
        /// </summary>
        protected static string Post(string url, string strJson, Dictionary<string, string> headers = null)
        {
            return RequestFun("POST", url, strJson, headers);
        }

        protected static string Get(string url, string strJson, Dictionary<string, string> headers = null)
        {
            return RequestFun("GET", url, strJson, headers);
        }

        /// <summary>
        /// Any exception, including the WebException that HttpWebRequest raises for error statuses,
        /// is logged and gives the empty string. So does any status other than 200. Request treats
        /// an empty result as the cue to retry through CommonUrlAction.
        /// </summary>
        protected static string RequestFun(string method, string url, string strJson, Dictionary<string, string> headers = null )
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // Create POST data and convert it to a byte array.
                byte[] postBytes = Encoding.UTF8.GetBytes(strJson);
                // Set the request method.
                request.Method = method;
                // HttpWebRequest.Timeout is in milliseconds, so this allows 30 seconds for the
                // response.
                request.Timeout = 30000;
                request.ContentType = "application/json";
                // Headers are set one at a time, so a header that throws is logged and the rest
                // are still applied.
                if (headers != null)
                {
                    foreach (var item in headers)
                    {
                        try
                        {
                            SetHttpWebRequestHeader(request, item.Key, item.Value);
                        }
                        catch (Exception e)
                        {
                            LogHelper.WriteLog("set header Exception ===, key: " + item.Key +", value: " + item.Value + ", message: " + e.Message);
                        }
                    }
                }
                // A body is written only when non-empty; an empty string sends no content and sets
                // no Content-Length.
                if (postBytes.Length > 0)
                {
               


                    request.ContentLength = postBytes.Length;
                    using (Stream postStream = request.GetRequestStream())
                    {
                        postStream.Write(postBytes, 0, postBytes.Length);
                    }
                }
                // Get response associated with the request.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    LogHelper.WriteLog(String.Format("Post Request result code is {0}", response.StatusCode));
                    // Only status 200 returns the body text; any other successful status falls
                    // through to the empty string.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }
                }
                return string.Empty;
            }
            catch (Exception e)
            {
                LogHelper.WriteLog(e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// This function allows you to set any HTTP headers in a WebRequest for this Connection
        /// </summary>
        /// <param name="request">The WebRequest to set the header against</param>
        /// <param name="headerLabel">The header label you want to set</param>
        /// <param name="headerValue">The header value you want to set</param>
        /// <returns>true if successful, false if not</returns>
        protected static bool SetHttpWebRequestHeader(HttpWebRequest request, string headerLabel, string headerValue)
        {
            // HttpWebRequest does not allow restricted headers to be set through its Headers
            // collection, so these names go through their typed properties. Returns false only for
            // a null request, an empty label, or a Range value that is not two numbers joined by a
            // hyphen. Unparsable Content-Length, Date or If-Modified-Since values are skipped and
            // still return true.
            if (request == null)
            {
                return false;
            }
            if (String.IsNullOrEmpty(headerLabel))
            {
                return false;
            }
            if (headerLabel.Equals("Accept", StringComparison.InvariantCultureIgnoreCase))
            {
                request.Accept = headerValue;
            }
            else if (headerLabel.Equals("Connection", StringComparison.InvariantCultureIgnoreCase))
            {
                request.Connection = headerValue;
            }
            else if (headerLabel.Equals("Content-Length", StringComparison.InvariantCultureIgnoreCase))
            {
                long contentLen = 0;
                if (long.TryParse(headerValue, out contentLen))
                {
                    request.ContentLength = contentLen;
                }
            }
            else if (headerLabel.Equals("Content-Type", StringComparison.InvariantCultureIgnoreCase))
            {
                request.ContentType = headerValue;
            }
            else if (headerLabel.Equals("Date", StringComparison.InvariantCultureIgnoreCase))
            {
                DateTime dt;
                if (DateTime.TryParse(headerValue, out dt))
                {
                    request.Date = dt;
                }
            }
            else if (headerLabel.Equals("Referer", StringComparison.InvariantCultureIgnoreCase))
            {
                request.Referer = headerValue;
            }
            else if (headerLabel.Equals("User-Agent", StringComparison.InvariantCultureIgnoreCase))
            {
                request.UserAgent = headerValue;
            }
            else if (headerLabel.Equals("Host", StringComparison.InvariantCultureIgnoreCase))
            {
                request.Host = headerValue;
            }
            else if (headerLabel.Equals("If-Modified-Since", StringComparison.InvariantCultureIgnoreCase))
            {
                DateTime dt;
                if (DateTime.TryParse(headerValue, out dt))
                {
                    request.IfModifiedSince = dt;
                }
            }
            else if (headerLabel.Equals("Range", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // "0-499" splits into 0 and 499 and becomes AddRange(0, 499). An open form
                    // like "500-" has an empty second part and returns false.
                    string[] parts = headerValue.Split(new char[] { '-' });
                    long start, end;
                    if (parts.Length == 2 &&
                        long.TryParse(parts[0], out start) &&
                        long.TryParse(parts[1], out end))
                    {
                        request.AddRange(start, end);
                    }
                    else
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
            }
            else if (headerLabel.Equals("Transfer-Encoding", StringComparison.InvariantCultureIgnoreCase))
            {
                request.TransferEncoding = headerValue;
            }
            else if (headerLabel.Equals("Expect", StringComparison.InvariantCultureIgnoreCase))
            {
                request.Expect = headerValue;
            }
            else
            {
                try
                {
                    // Any other name goes straight into the collection. If it is rejected, the
                    // error is logged and the method still returns true.
                    request.Headers[headerLabel] = headerValue;
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("set header Exception, key: " + headerLabel +", value: " + headerValue + ", message: " + ex.Message);
                }
            }
            return true;
        }

        /// <summary>
        /// Default header set for the CommonUrlAction fallback, used when the caller passed no
        /// headers.
        /// </summary>
        private static Dictionary<string, string> GetHeaders()
        {
            var dic = new Dictionary<string, string>();
            dic.Add("Content-Type", "application/json");
            return dic;
        }

        /// <summary>
        /// Encodes the text with the system's default code page, then decodes those bytes as UTF-8,
        /// before the fallback request.
        /// </summary>
        private static string GetUtf8String(string postData)
        {
            return System.Text.Encoding.UTF8.GetString(System.Text.Encoding.Default.GetBytes(postData));
        }

        /// <summary>
        /// Returns the mapped result code. ActionDealData is called only when that code is 0, and
        /// it receives the parsed data, which may be default(T). actRequest makes the first
        /// attempt, and isPost decides which CommonUrlAction function the fallback uses.
        /// </summary>
        private static int Request<T>(string webInterface, object jsonobj, Action<T> ActionDealData, Dictionary<string, string> headers, bool isNeedEncrypt, Func<string, string, Dictionary<string, string>, string> actRequest, bool isPost = false)
        {
            try
            {
                string postData = string.Empty;
                if (jsonobj != null)
                {
                    postData = ConvertHelper.SerializeObject(jsonobj);
                }
                if (isNeedEncrypt)
                {
                    postData = ConvertHelper.Encrypt(postData);
                }
                string purl = HttpClientHelper.CombineUrl(NewRegisterBuyHelper.AccountDomain, webInterface);
                {
                    try
                    {
                        // The URL and body are logged only after AES encryption, and only the
                        // header names are written, not their values.
                        string encryptedUrl = ConvertHelper.AesEncrypt(purl, "YOUR_AES_KEY_16B", "YOUR_AES_IV_16B!");
                        string encryptedstr = ConvertHelper.AesEncrypt(postData, "YOUR_LOG_KEY_16B", "YOUR_AES_IV_16B!");
                        LogHelper.WriteLog("Request Info:url=" + encryptedUrl + ",poststr=" + encryptedstr + ",headers=" + ConvertHelper.SerializeObject(headers?.Keys));
                    }
                    catch(Exception)
                    {

                    }                
                }
                // If actRequest is null, responsestr stays null and the fallback below is used.
                string responsestr = actRequest?.Invoke(purl, postData, headers);

                try
                {
                    string encryptedJson = ConvertHelper.AesEncrypt(responsestr, "YOUR_AES_KEY_16B", "YOUR_AES_IV_16B!");
                    LogHelper.WriteLog("Response info:" + encryptedJson);
                }
                catch (Exception)
                {

                }

                // For an empty reply: if CommonUrlAction has not been set up, NetworkError is
                // returned at once. Otherwise the request is repeated through CommonUrlAction with
                // 10000u timeout values, and an empty reply from that also gives NetworkError.
                if (string.IsNullOrWhiteSpace(responsestr))
                {
                    if (!CommonUrlAction.IsHasInitHttpRequest)
                    {
                        LogHelper.WriteLog("Libcurl httprequest has not defined!");
                        return (int)EnumResultType.NetworkError;
                    }
                    postData = GetUtf8String(postData);
                    headers = (headers == null || headers.Count == 0) ? GetHeaders() : headers;
                    responsestr = isPost
                        ? CommonUrlAction.PostHttptRequestContent(purl, postData, headers, 10000u, 10000u)
                        : CommonUrlAction.GetHttptRequestContent(purl, headers, 10000u, 10000u);
                    if (String.IsNullOrEmpty(responsestr))
                    {
                        return (int)EnumResultType.NetworkError;
                    }
                }
                LogHelper.WriteLog("Before Serialize response data");
                int status;
                T resultdata = GetData<T>(responsestr, out status);
                // status is the envelope's code, or 200003 when the reply cannot be parsed. 200003
                // is not one of ConvertHttpCode's cases, so it maps to UnkownException.
                int code = ConvertHelper.ConvertHttpCode(status);
                if (code == 0)
                {
                    ActionDealData?.Invoke(resultdata);
                }
                return code;
            }
            catch (Exception e)
            {
                LogHelper.WriteExceptionLog("HttpClientHelper.Request", e);
                // Unexpected exceptions return 200003 directly, without the mapping that server
                // codes go through.
                return 200003;
            }
        }

        /// <summary>
        /// Parses the reply as ResponseData and takes its Code as the status. When Data is present,
        /// its text goes through Decrypt. Base64 ciphertext becomes JSON, while plain JSON fails to
        /// decode and comes back unchanged, so both forms reach DeserializeObject&lt;T&gt;. An
        /// envelope that cannot be parsed gives status 200003 and default(T).
        /// </summary>
        public static T GetData<T>(string responsestr, out int status)
        {
            ResponseData responsedata;
            try
            {
                responsedata = ConvertHelper.DeserializeObject<ResponseData>(responsestr);
                if (responsedata == null)
                {
                    LogHelper.WriteLog("ResponseData can not Deserialize to object");
                    status = 200003;
                    return default(T);
                } else
                {
                    LogHelper.WriteLog("ResponseData can Deserialize to object");
                }
                status = responsedata.Code;
                T resultdata = default(T);
                if (responsedata.Data != null)
                {
                    var datajson = responsedata.Data.ToString();
                    datajson = ConvertHelper.Decrypt(datajson);
                    LogHelper.WriteLog("datajson decrypt data");
                    resultdata = ConvertHelper.DeserializeObject<T>(datajson);

                }
                LogHelper.WriteLog("datajson DeserializeObject success");
                return resultdata;
            }
            catch
            {
                LogHelper.WriteLog("datajson can not decrypt data");
            }
           
            // Reached only when the steps above throw. The reply is parsed again as a typed
            // ResponseDataBase<T>, without decryption.
            return GetNoDecryptData<T>(responsestr, out status);
        }

        /// <summary>
        /// Reads the envelope with Data typed directly as T. A reply that cannot be parsed gives
        /// status 200003 and default(T).
        /// </summary>
        public static T GetNoDecryptData<T>(string responsestr, out int status)
        {
            var responsedata = ConvertHelper.DeserializeObject<ResponseDataBase<T>>(responsestr);
            if (responsedata == null)
            {
                LogHelper.WriteLog("DoDecryptData can not DeserializeObject");
                status = 200003;
                return default(T);
            }

            status = responsedata.Code;
            return responsedata.Data;
        }

        /// <summary>
        /// isPost is true, so the fallback also sends the body by POST.
        /// </summary>
        internal static int Post<T>(string webInterface, object jsonobj, Action<T> ActionDealData, Dictionary<string, string> headers = null, bool isNeedEncrypt = false)
        {
            return Request<T>(webInterface, jsonobj, ActionDealData, headers, isNeedEncrypt, Post, true);
        }

        /// <summary>
        /// isPost is false, so the CommonUrlAction fallback issues a GET and does not send
        /// postData.
        /// </summary>
        internal static int Get<T>(string webInterface, object jsonobj, Action<T> ActionDealData, Dictionary<string, string> headers = null, bool isNeedEncrypt = false)
        {
            return Request<T>(webInterface, jsonobj, ActionDealData, headers, isNeedEncrypt, Get);
        }

        /// <summary>
        /// A blank token returns 200002 without sending any request. Otherwise sends a GET to
        /// linksite with a Bearer Authorization header and a JSON content type, with encryption
        /// off. Exceptions return 200003.
        /// </summary>
        internal static int GetInfo<TData>(string token, string linksite, object jsonobj, Action<TData> setData)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(token))
                {
                    return 200002;
                }
                var header = new Dictionary<string, string>();
 
                header.Add("Content-Type", "application/json");
                header.Add("Authorization", "Bearer " + token);
                return HttpClientHelper.Get(linksite, jsonobj, setData, header, false);
            }
            catch (Exception e)
            {
                LogHelper.WriteExceptionLog("GetInfo Exception", e);
                return 200003;
            }
        }
    }
}
