/*
 * Fetches the order details for a token synchronously inside the constructor, so GetInstance
 * returns only after the request ends. The primary helper is tried first, and an empty reply
 * switches to the fallback helper. StatusCode keeps the reply's status for this instance, while
 * OrderInformation is static and shared. A detail object is kept only when status is "200" and
 * data is neither empty nor "[]". Failures are reported through GAHelpers.GAPayFailedReason.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using IxdeNia.Helpers.Context;
using IxdeNia.Models;

namespace IxdeNia.Services
{
    public class PayYesOrderDetailSever
    {
        /// <summary>
        /// 返回Http请求获得状态码
        /// </summary>
        public string StatusCode { get; set; } = "";

        /// <summary>
        /// 返回Http支付订单描述信息
        /// </summary>
        public static OrderInformation OrderInformation { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public static PayYesOrderDetailSever GetInstance(string token)
        {
            return new PayYesOrderDetailSever(token);
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="token"></param>
        private PayYesOrderDetailSever(string token)
        {
            InitServer(token);
        }

        /// <summary>
        /// 初始化订单详情请求
        /// </summary>
        private void InitServer(string token)
        {
            StatusCode = "";
            // Clearing the shared OrderInformation first means a failed request never leaves an
            // earlier order visible. It is also cleared for every other instance that reads it.
            OrderInformation = null;

            try
            {
                Dictionary<string, object> _paramenter = new Dictionary<string, object>();
                HttpHelperBase hh = new HttpHelperBase();
                _paramenter.Add("token", token);
                string urlstr = ApiUrlServer.GetApiUrl(ApiType.GET_ORDERPOLLING);
                string paramenterstr = AidedBase.GetHttpPatamenter(_paramenter);

                // The token travels both inside the encoded parameter string and as its own
                // argument to the helper.
                HttpHelperBaseGetData(urlstr, token, paramenterstr);
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Info("PayYesOrderDetailSever:Exception:" + ex.Message);
            }
        }

        private void HttpHelperBaseGetData(string urlstr, string tokenstr, string paramenterstr)
        {
            try
            {
                HttpHelperBase hh = new HttpHelperBase();
                string gettext = hh.GetPayYesOrderDetail(urlstr, tokenstr, paramenterstr);

                // An empty or null reply is not retried with the same helper. It goes once to the
                // fallback.
                if (string.IsNullOrEmpty(gettext))
                {
                    NewHttpHelperBaseGetData(urlstr, tokenstr, paramenterstr);
                    return;
                }

                //读取返回状态码
                StatusCode = AidedBase.ReadJsonObjectKey(gettext, "status");

                // Status is compared as text, so a reply without a status key also fails here and
                // is reported as "error_" with whatever was read appended.
                if (StatusCode != "200")
                {
                    AidedBase.LogProt?.Info($"PayYesOrderDetailSever  status:{StatusCode}");
                    IxdeNia.Helpers.Context.GAHelpers.GAPayFailedReason("error_" + StatusCode);
                    return;
                }

                //返回支付订单详情Data
                string data = AidedBase.ReadJsonObjectKey(gettext, "data");

                if (data != "" && data != "[]")
                {
                    //Reader data
                    OrderInformation = JsonConvert.DeserializeObject<OrderInformation>(data);
                }
                else
                {
                    //订单详情Data为空
                    OrderInformation = null;
                }


            }
            catch (Exception ex)
            {
                // An exception, such as malformed data JSON, is reported as OtherError. StatusCode
                // keeps what was read before the failure.
                IxdeNia.Helpers.Context.GAHelpers.GAPayFailedReason("OtherError");
                AidedBase.LogProt?.Error("PayYesOrderDetailSever HttpHelperBaseGetData:", ex);
            }
        }

        private void NewHttpHelperBaseGetData(string newurl, string newtoken, string newparamenter)
        {
            try
            {
                NewHttpHelperBase nhh = new NewHttpHelperBase();
                string newGettext = nhh.NewGetPayYesOrderDetail(newurl, newtoken, newparamenter);

                if (string.IsNullOrEmpty(newGettext))
                {
                    // "000" marks that both helpers returned nothing, as opposed to any server
                    // status. OrderInformation stays null.
                    StatusCode = "000";
                    return;
                }


                StatusCode = AidedBase.ReadJsonObjectKey(newGettext, "status");

                // This mirrors the primary path: a non-200 status leaves OrderInformation null and
                // reports error_ plus the status.
                if (StatusCode != "200")
                {
                    AidedBase.LogProt?.Info($"PayYesOrderDetailSever  status:{StatusCode}");
                    IxdeNia.Helpers.Context.GAHelpers.GAPayFailedReason("error_" + StatusCode);
                    return;
                }

                //返回支付订单详情Data
                string data = AidedBase.ReadJsonObjectKey(newGettext, "data");

                if (data != "" && data != "[]")
                {
                    //Reader data
                    OrderInformation = JsonConvert.DeserializeObject<OrderInformation>(data);
                }
                else
                {
                    //订单详情Data为空
                    OrderInformation = null;
                }

            }
            catch (Exception ex)
            {
                IxdeNia.Helpers.Context.GAHelpers.GAPayFailedReason("OtherError");
                AidedBase.LogProt?.Error("PayYesOrderDetailSever NewHttpHelperBaseGetData:", ex);
            }
        }
    }
}
