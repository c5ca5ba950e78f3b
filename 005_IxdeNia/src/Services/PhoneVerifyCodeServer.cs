/*
 * Requests an SMS verification code for a phone number synchronously inside the constructor. It
 * tries the primary helper with retries first and, if that yields nothing, the fallback helper.
 * The outcome is left in three properties: _getVerifyCodeSuccess on the instance, and
 * _serverStatusCode and _massage as statics, so each new request overwrites what an older instance
 * reported. Success means the status text is exactly "200", and failures are also sent to
 * GAHelpers.GAReasonOfGetVerifCodeFailed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using IxdeNia.Helpers.Context;

namespace IxdeNia.Services
{
    public class PhoneVerifyCodeServer
    {
        /// <summary>
        /// 返回Http请求获得状态码
        /// </summary>
        public static string _serverStatusCode { get; set; } = "";

        /// <summary>
        /// 返回Http请求获得验证码结果
        /// </summary>
        public bool _getVerifyCodeSuccess { get; set; }

        /// <summary>
        /// 返回Http请求获得描述
        /// </summary>
        public static string _massage { get; set; } = "";

        //Http请求数据帮助类参数
        private readonly string address = "/v1/sms-code";
        /// <summary>
        /// Each instance builds its own dictionary, so the phone key is added once per request.
        /// </summary>
        private Dictionary<string, object> _paramenter = new Dictionary<string, object>();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="phone"></param>
        /// <returns></returns>
        public static PhoneVerifyCodeServer GetInstance(string phone)
        {
            return new PhoneVerifyCodeServer(phone);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        private PhoneVerifyCodeServer(string phone)
        {
            InitServer(phone);
        }

        /// <summary>
        /// 初始化验证码请求
        /// </summary>
        private void InitServer(string phone)
        {

            // All three results are reset before the request, so the shared statics never carry an
            // earlier phone's message into this run.
            _getVerifyCodeSuccess = false;
            _serverStatusCode = "";
            _massage = "";

            try
            {
                AidedBase.LogProt?.Info("PhoneVerifyCodeServer Init");
                _paramenter.Add("phone", phone);
                string ApiUrladdress = ApiUrlServer.GetApiUrl(ApiType.GET_SMSCODE);
                string paramenters = AidedBase.GetHttpPatamenter(_paramenter);

                HttpHelperBaseGetData(ApiUrladdress, paramenters);
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("PhoneVerifyCodeServer:", ex);
            }
        }

        /// <summary>
        /// 获得验证码数据
        /// </summary>
        private void HttpHelperBaseGetData(string urlstr, string paramenterstr)
        {
            try
            {
                HttpHelperBase hh = new HttpHelperBase();
                string gettext = string.Empty;
                // Up to three attempts, with a 20 second pause after each empty reply, the third
                // included. The calling thread can therefore block about 60 seconds before the
                // fallback starts.
                for (int i = 0; i < 3; i++)
                {
                    gettext = hh.GetVerifyCode(urlstr, paramenterstr);
                    if (!string.IsNullOrEmpty(gettext))
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(20000);
                }

                // The literal text "NULL" is treated like an empty reply and sends the request to
                // the fallback.
                if (string.IsNullOrEmpty(gettext) || gettext == "NULL")
                {
                    NewHttpHelperBaseGetData(urlstr, paramenterstr);
                    return;
                }

                //判断状态码是否正确 200错误返回提示验证码发送成功
                string status = AidedBase.ReadJsonObjectKey(gettext, "status");
                // A reply without a status key is read under code instead. The fallback path has
                // no such second lookup.
                if (string.IsNullOrEmpty(status))
                {
                    status = AidedBase.ReadJsonObjectKey(gettext, "code");
                }

                _serverStatusCode = status;

                _getVerifyCodeSuccess = (status == "200");

                // With no status at all, two events are reported: OtherError here, then error_
                // followed by the empty status below, since an empty status is not "200".
                if (string.IsNullOrEmpty(status))
                {
                    IxdeNia.Helpers.Context.GAHelpers.GAReasonOfGetVerifCodeFailed("OtherError");
                }

                AidedBase.LogProt?.Info($"PhoneVerifyCodeServer  status:{status}");

                // The message is read on success as well as on failure, with its double quotes
                // removed.
                _massage = AidedBase.ReadJsonObjectKey(gettext, "msg").Replace("\"", "");
                //如果失败返回失败信息
                if (!_getVerifyCodeSuccess)
                {
                    IxdeNia.Helpers.Context.GAHelpers.GAReasonOfGetVerifCodeFailed("error_" + status);
                    AidedBase.LogProt?.Info($"PhoneVerifyCodeServer  Errormes:{_massage}");
                }
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("PhoneVerifyCodeServer HttpHelperBaseGetData:", ex);
            }
        }

        private void NewHttpHelperBaseGetData(string newurl, string newparamenter)
        {
            try
            {
                NewHttpHelperBase nhh = new NewHttpHelperBase();
                string newGettext = nhh.NewGetVerifyCode(newurl, newparamenter);

                // The fallback tells two failures apart. "NULL" is reported as a timeout with
                // error_TimeOut. An empty reply gets the network message and no analytics event.
                // Both set status "WEB".
                if (newGettext == "NULL")
                {
                    _getVerifyCodeSuccess = false;
                    _massage = "请求超时，请稍后重试";
                    _serverStatusCode = "WEB";
                    IxdeNia.Helpers.Context.GAHelpers.GAReasonOfGetVerifCodeFailed("error_TimeOut");
                    return;
                }

                //如果访问失败直接返回
                if (string.IsNullOrEmpty(newGettext))
                {
                    _getVerifyCodeSuccess = false;
                    _massage = "网络异常，请确保您的网络连接正常";
                    _serverStatusCode = "WEB";
                }
                else
                {
                    //判断状态码是否正确 200错误返回提示验证码发送成功
                    string status = AidedBase.ReadJsonObjectKey(newGettext, "status");
                    _serverStatusCode = status;

                    // From here the fallback follows the primary path, except that a missing
                    // status is not looked up under code.
                    _getVerifyCodeSuccess = (status == "200");

                    if (string.IsNullOrEmpty(status))
                    {
                        IxdeNia.Helpers.Context.GAHelpers.GAReasonOfGetVerifCodeFailed("OtherError");
                    }

                    AidedBase.LogProt?.Info($"New PhoneVerifyCodeServer  status:{status}");
                    _massage = AidedBase.ReadJsonObjectKey(newGettext, "msg").Replace("\"", "");
                    //如果失败返回失败信息
                    if (!_getVerifyCodeSuccess)
                    {
                        IxdeNia.Helpers.Context.GAHelpers.GAReasonOfGetVerifCodeFailed("error_" + status);

                        AidedBase.LogProt?.Info($"New PhoneVerifyCodeServer  Errormes:{_massage}");
                    }
                }

            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("PhoneVerifyCodeServer NewHttpHelperBaseGetData:", ex);
            }
        }
    }
}
