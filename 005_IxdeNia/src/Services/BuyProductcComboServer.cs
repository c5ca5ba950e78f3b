using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using IxdeNia.Helpers.Context;
using IxdeNia.Models;

namespace IxdeNia.Services
{
    /// <summary>
    /// 官网购物车下单（/v1/cart）：成功时得到购物车，失败时留下状态码与描述
    /// </summary>
    public class BuyProductcComboServer
    {
        /// <summary>
        /// 下单是否成功
        /// </summary>
        public bool _isBuyComboSuccess { get; set; }

        /// <summary>
        /// 下单得到的购物车
        /// </summary>
        public static ShoppingCart _shoppingCart { get; set; }

        /// <summary>
        /// 返回状态码：服务器的 status，网络失败为 WEB
        /// </summary>
        public static string _serverStatusCode { get; set; } = "";

        /// <summary>
        /// 返回描述
        /// </summary>
        public static string _massage { get; set; } = "";

        public static BuyProductcComboServer GetInstance(Combo combo, string phone, string smsCode, string discountCode, bool isRetry)
        {
            return new BuyProductcComboServer(combo, phone, smsCode, discountCode, isRetry);
        }

        private BuyProductcComboServer(Combo combo, string phone, string smsCode, string discountCode, bool isRetry)
        {
            InitServer(combo, phone, smsCode, discountCode, isRetry);
        }

        private void InitServer(Combo combo, string phone, string smsCode, string discountCode, bool isRetry)
        {
            _isBuyComboSuccess = false;
            _shoppingCart = null;
            _serverStatusCode = "";
            _massage = "";
            try
            {
                AidedBase.LogProt?.Info("BuyProductcComboServer Init");
                Dictionary<string, object> paramenter = new Dictionary<string, object>
                {
                    { "goods_id", combo.Id },
                    { "site_id", combo.SiteId },
                    { "cart", combo.Cart },
                    { "phone", phone },
                    { "sms_code", smsCode },
                    { "discount_code", discountCode ?? "" }
                };
                Dictionary<string, string> headers = new Dictionary<string, string> { { "lang", "zh-cn" } };
                string url = ApiUrlServer.GetApiUrl(ApiType.GET_ORDER);
                string response = Post(url, paramenter, headers);
                // An empty reply is sent once more when asked to retry.
                if (string.IsNullOrEmpty(response) && isRetry)
                {
                    response = Post(url, paramenter, headers);
                }
                if (string.IsNullOrEmpty(response))
                {
                    _serverStatusCode = "WEB";
                    return;
                }
                _serverStatusCode = AidedBase.ReadJsonObjectKey(response, "status");
                _massage = AidedBase.ReadJsonObjectKey(response, "msg").Replace("\"", "");
                string data = AidedBase.ReadJsonObjectKey(response, "data");
                if (_serverStatusCode == "200" && data != "" && data != "[]")
                {
                    _shoppingCart = JsonConvert.DeserializeObject<ShoppingCart>(data);
                    _isBuyComboSuccess = _shoppingCart != null && !string.IsNullOrEmpty(_shoppingCart.Token);
                }
                if (!_isBuyComboSuccess)
                {
                    GAHelpers.GAPaySubmitFailedReason("error_" + _serverStatusCode);
                }
            }
            catch (Exception ex)
            {
                _serverStatusCode = "1000";
                AidedBase.LogProt?.Error("BuyProductcComboServer:", ex);
            }
        }

        private static string Post(string url, Dictionary<string, object> paramenter, Dictionary<string, string> headers)
        {
            try
            {
                return HttpHelper.Instance.PostJson(url, paramenter, headers);
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("BuyProductcComboServer Post:", ex);
                return "";
            }
        }
    }
}
