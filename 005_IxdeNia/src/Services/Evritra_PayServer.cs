/*
 * Runs a device-ID based payment through the native LYSDK2 wrapper, using one shared instance
 * built by the static constructor. Init stores the parent window and gID and fetches the app info
 * once. StartPayAsync then reads a device ID and creates the order on the server with CreateOrder.
 * It runs PayOrder on the WPF dispatcher and, when the SDK reports a completed payment, starts
 * PaymentOrderPolling. Every outcome reaches the caller through payCallback, which may run on a
 * thread-pool thread, on the UI thread or on the polling task, depending on where the flow ends.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using IxdeNia.Helpers;
using IxdeNia.Helpers.Context;
using IxdeNia.Models;

namespace IxdeNia.Services
{
    /// <summary>
    /// 联想支付服务
    /// </summary>
    public class Evritra_PayServer
    {
        /// <summary>
        /// The single instance is assigned only by the static constructor, so GetInstance returns
        /// it from first use onward.
        /// </summary>
        private static Evritra_PayServer _instance;
        /// <summary>
        /// The three delegate fields keep the callbacks given to native code reachable for as long
        /// as this instance lives, because a delegate handed to unmanaged code must not be
        /// collected while that code can still call it.
        /// </summary>
        private LYSDK2.LYSDK_LOGIN_CALLBACK _loginCallBack;
        private LYSDK2.LYSDK_LOGOUT_CALLBACK _logoutCallBack;
        private LYSDK2.LYSDK_PAYSTATUS_CALLBACK _payStatusCallBack;
        /// <summary>
        /// StartPayAsync fills this field and CreateOrder reads it, so it holds the device ID of
        /// the latest payment attempt.
        /// </summary>
        private string _deviceID;
        private IntPtr _parentWindow = IntPtr.Zero;
        private long _gID;
        /// <summary>
        /// Cached after the first successful GetAppInfo and never refreshed. CreateOrder, PayOrder
        /// and StartPayAsync all read it.
        /// </summary>
        private EvritraAppInfo _evritraAppInfo;

        /// <summary>
        /// 初始化支付环境
        /// </summary>
        public static bool IsEnvInitialized = false;

        public static Evritra_PayServer GetInstance()
        {
            return _instance;
        }



        static Evritra_PayServer()
        {
            _instance = new Evritra_PayServer();
        }

        private Evritra_PayServer()
        {
            _loginCallBack = new LYSDK2.LYSDK_LOGIN_CALLBACK(OnLoginCallBack);
            _logoutCallBack = new LYSDK2.LYSDK_LOGOUT_CALLBACK(OnLogoutCallBack);
            _payStatusCallBack = new LYSDK2.LYSDK_PAYSTATUS_CALLBACK(OnPayStatusCallBack);
        }

        #region Cashier相关

        private void OnLoginCallBack(string loginfo)
        {
        }

        private void OnLogoutCallBack(int errorcode)
        {
        }

        private void OnPayStatusCallBack(int nRetCode, string orderNum)
        {

        }

        /// <summary>
        /// Posts the order as JSON and builds the SDK parameters from the reply's cart_id, its
        /// first goods entry and pay_notify. It returns ERROR_SUCCEED with param set, or
        /// ERROR_SMSCODE when there is no data and code is 200001. Any other reply without data
        /// gives UNKNOWN. Any exception gives ERROR_NETWORK, including a parse failure or an empty
        /// goods array, where First is null.
        /// </summary>
        internal LYPayError CreateOrder(long gID, string phone, string smsCode, out DeviceIDPayParam param)
        {
            // Callers should go by the return value. param is set only after the order data is
            // read, but an exception while reading the description leaves it set while
            // ERROR_NETWORK is returned.
            param = null;

            try
            {
                //创建订单
                string newurl = ApiUrlServer.GetApiUrl(ApiType.GET_ORDER);

                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("lang", "zh-cn");
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                parameters.Add("g", gID);
                parameters.Add("currency", "CNY");
                parameters.Add("phone", phone);
                parameters.Add("sms_code", smsCode);
                parameters.Add("l", 19);
                parameters.Add("prd", 34);
                parameters.Add("init_type", 14);

                Dictionary<string, string> parameters_pp = new Dictionary<string, string>();
                parameters_pp.Add("device_id", _deviceID);
                parameters.Add("pp", parameters_pp);

                string response = HttpHelper.Instance.PostJson(newurl, parameters, headers);

                JObject jo = JObject.Parse(response);
                if (jo.ContainsKey("data"))
                {
                    string cartId = jo["data"]["cart_id"].Value<string>();
                    JToken jToken = jo["data"]["goods"].First;
                    string goodsName = jToken["goods_name"].Value<string>();

                    string goodsCode = jToken["goods_id"].Value<string>();//产品ID，只能包含数字和字母,范围:0-9,a-z,A-Z
                    float totalPrice = jToken["total_price"].Value<float>();
                    string payNotify = jo["data"]["pay_notify"].Value<string>();
                    // The price is sent as a whole number of hundredths. A total_price of 19.9
                    // becomes a float close to 1990 after the multiplication, and Convert.ToInt64
                    // rounds to the nearest whole number, so 1990 is sent. AppID and MchID must be
                    // numeric strings, or Convert.ToInt64 throws and the result is ERROR_NETWORK.
                    param = new DeviceIDPayParam(Convert.ToInt64(_evritraAppInfo.AppID), Convert.ToInt64(_evritraAppInfo.MchID), cartId, goodsName, goodsCode, _deviceID, Convert.ToInt64(totalPrice * 100), payNotify, "COMMON_CASHIER");
                    param.GoodsDes = jToken["description"].Value<string>();//商品描述，不能包含：（'\'"<>&）
                    return LYPayError.ERROR_SUCCEED;
                }
                else
                {
                    AidedBase.LogProt?.Info("create order {0} failed:{1}", gID, response);
                    if (jo.ContainsKey("code") && jo["code"].Value<long>() == 200001L)//短信验证码验证失败
                    {
                        return LYPayError.ERROR_SMSCODE;
                    }
                }
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error(string.Format("create order {0} failed",gID), ex);
                return LYPayError.ERROR_NETWORK;
            }

            return LYPayError.UNKNOWN;
        }

        /// <summary>
        /// Hands the parameters to the SDK as a NUL-terminated UTF-8 JSON string in unmanaged
        /// memory, leaving out null properties, and returns the SDK code cast to LYSDKError.
        /// Exceptions from serialization, allocation or the native call reach the caller.
        /// </summary>
        internal LYSDKError PayOrder(DeviceIDPayParam payParam)
        {
            string value = JsonConvert.SerializeObject(payParam, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented });
            // Marshal.Copy copies only the bytes it is given, so the appended '\0' is what lets
            // native code find the end of the string.
            byte[] array = Encoding.UTF8.GetBytes(value + '\0');
            IntPtr intPtr = Marshal.AllocHGlobal(array.Length);
            Marshal.Copy(array, 0, intPtr, array.Length);
            StringBuilder stringBuilder = new StringBuilder(2048);

            // The 2048 passed here must match the StringBuilder capacity above, because the SDK
            // writes up to that many characters. The buffer is released once the call returns.
            try
            {
                return (LYSDKError)LYSDK2.LYSDK_PayByDeviceID(_parentWindow, _evritraAppInfo.Key, intPtr, stringBuilder, 2048, _payStatusCallBack);
            }
            finally
            {
                Marshal.FreeHGlobal(intPtr);
            }
        }

        /// <summary>
        /// Returns at once and polls on a background task up to 20 times, 5 seconds apart. After
        /// that it reports once through pollingCallback on that task's thread.
        /// </summary>
        internal void PaymentOrderPolling(string cartId, Action<LYPayError, OrderInformation> pollingCallback)
        {
            Task.Factory.StartNew(() =>
            {
                // Only a reply for this cart with status 3 confirms the payment.
                LYPayError error = LYPayError.ERROR_PAY;
                OrderInformation orderInfo = null;
                for (int i = 0; i < 20; i++)
                {
                    string param = "?cart_id=" + cartId;
                    string apiurl = ApiUrlServer.GetApiUrl(ApiType.GET_ORDERPOLLING);

                    string url = apiurl + param;
                    Dictionary<string, string> headers = new Dictionary<string, string>();
                    headers.Add("lang", "zh-cn");

                    // A failed or unreadable reply is logged and counts as one unanswered poll.
                    try
                    {
                    string response = HttpHelper.Instance.Get(url, headers);
                    JObject obj = JObject.Parse(response);
                    // A reply without code 200 or data, or one for another cart id, leaves error
                    // and orderInfo as an earlier poll set them.
                    if (obj.ContainsKey("code") && obj["code"].Value<int>() == 200 && obj.ContainsKey("data"))
                    {

                        JToken data = obj["data"];

                        string cartid = data["cart_id"].Value<string>();
                        int status = data["status"].Value<int>();
                        if (cartId == cartid)
                        {
                            // orderInfo is rebuilt from the raw data text of every matching reply.
                            // An empty string or "[]" clears it, so it reflects the latest
                            // matching reply.
                            string datastr = AidedBase.ReadJsonObjectKey(response, "data");
                            if (datastr != "" && datastr != "[]")
                            {
                                orderInfo = JsonConvert.DeserializeObject<OrderInformation>(datastr);
                            }
                            else
                            {
                                orderInfo = null;
                            }
                            // Status 3 ends polling at once. Status 5 records expiry but polling
                            // goes on, so a later status 3 still wins. If the last matching reply
                            // was status 5, ERROR_ORDER_EXPIRATION is reported.
                            if (status == 3)
                            {
                                error = LYPayError.ERROR_SUCCEED;
                                break;
                            }
                            else if (status == 5)
                            {
                                error = LYPayError.ERROR_ORDER_EXPIRATION;
                            }
                            else
                            {
                                error = LYPayError.ERROR_PAY;
                            }
                        }
                    }
                    }
                    catch (Exception ex)
                    {
                        AidedBase.LogProt?.Error("polling order failed", ex);
                    }
                    // The pause follows every poll that did not end in status 3, the twentieth
                    // included, so a run without success takes about 100 seconds plus request
                    // time.
                    Thread.Sleep(5000);
                }
                // A RegCode in the first item of the last order read counts as success even
                // without status 3. For example, status 5 on every poll with a RegCode present
                // still reports ERROR_SUCCEED.
                if (orderInfo != null && orderInfo.Items != null && orderInfo.Items.Count > 0 && !string.IsNullOrEmpty(orderInfo.Items[0].RegCode))
                {
                    error = LYPayError.ERROR_SUCCEED;
                }
                pollingCallback?.Invoke(error, orderInfo);
            });
        }
        #endregion Cashier相关

        #region ==========设置参数相关==========
        /// <summary>
        /// 启动支付，渠道点击开始支付按钮调用
        /// </summary>
        /// <param name="phone">手机号</param>
        /// <param name="smsCode">验证码</param>
        /// <param name="payCallback">支付回调</param>
        internal Task StartPayAsync(string phone, string smsCode, Action<LYPayError, OrderInformation> payCallback)
        {
            // The task completes once the SDK call is queued on the dispatcher, not when payment
            // ends. The outcome arrives only through payCallback.
            return Task.Run(() =>
            {
                // Any exception, such as a missing SDK library, ends the payment through the
                // callback.
                try
                {
                string appInfoJson = JsonConvert.SerializeObject(_evritraAppInfo);
                _deviceID = LYSDK2.GetDeviceID(appInfoJson);

                AidedBase.LogProt?.Info("Get device id:{0}", _deviceID);
                if (string.IsNullOrEmpty(_deviceID))
                {
                    payCallback?.Invoke(LYPayError.ERROR_DEVICEID, null);
                    return;
                }

                DeviceIDPayParam payParam = null;

                AidedBase.LogProt?.Info("create order {0}", _gID);
                // The _gID used here is the value set by Init, so Init must run first. Init also
                // loads _evritraAppInfo, which CreateOrder and PayOrder need.
                var createOrderResult = CreateOrder(_gID, phone, smsCode, out payParam);
                AidedBase.LogProt?.Info("create order {0} result:{1}", _gID, createOrderResult);
                // An order failure such as ERROR_SMSCODE or ERROR_NETWORK goes straight to the
                // callback, and no SDK payment is started.
                if (createOrderResult != LYPayError.ERROR_SUCCEED)
                {//直接返回
                    payCallback?.Invoke(createOrderResult, null);
                    return;
                }

                LYSDKError payResult = LYSDKError.ERRCODE_SUCCESS;
                // BeginInvoke queues the native payment call on the UI thread and returns at once,
                // so the outer try no longer covers it. Exceptions from PayOrder are handled
                // inside the queued action instead.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    AidedBase.LogProt?.Info("start pay order {0}", payParam.GoodsCode);
                    try
                    {
                        payResult = PayOrder(payParam);
                    }
                    catch (Exception ex)
                    {
                        AidedBase.LogProt?.Error("pay order failed", ex);
                        payCallback?.Invoke(LYPayError.ERROR_PAY, null);
                        return;
                    }
                    AidedBase.LogProt?.Info("pay order {0} result = {1}", payParam.GoodsCode, payResult);
                    // Only PAYCOMPLETED moves on to polling. PAYCANCEL maps to ERROR_CANCEL and
                    // every other SDK code maps to ERROR_PAY.
                    if (payResult != LYSDKError.PAYCOMPLETED)
                    {
                        //如果成功不返回，进入轮询，否则直接返回出错信息
                        if (payResult == LYSDKError.PAYCANCEL)
                        {//准备退出
                            payCallback?.Invoke(LYPayError.ERROR_CANCEL, null);
                        }
                        else
                        {//支付失败
                            payCallback?.Invoke(LYPayError.ERROR_PAY, null);
                        }
                    }
                    else
                    {//进入轮询状态
                        AidedBase.LogProt?.Info("start polling order.");
                        PaymentOrderPolling(payParam.MchNo, (r, i) =>
                        {
                            AidedBase.LogProt?.Info("polling order result = {0}.", r);
                            payCallback?.Invoke(r, i);
                        });
                    }
                }));
                }
                catch (Exception ex)
                {
                    AidedBase.LogProt?.Error("start pay failed", ex);
                    payCallback?.Invoke(LYPayError.UNKNOWN, null);
                }
            });
        }

        /// <summary>
        /// 获取联想AppInfo
        /// </summary>
        internal EvritraAppInfo GetAppInfo(int pid)
        {
            // Returns null when the reply has no data, when the decrypted pri_key is empty, or on
            // any exception such as a network or parse failure.
            try
            {
                string url = ApiUrlServer.GetApiUrl(ApiType.GET_APPCONFIG);

                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers.Add("lang", "zh-cn");

                // The query always carries prd 34, the same prd CreateOrder sends, with pid as
                // rid. For example, pid 7 gives ?prd=34&rid=7.
                url = string.Format("{0}?prd=34&rid={1}", url, pid);

                AidedBase.LogProt?.Info("Get {0} app info.", pid);

                string response = HttpHelper.Instance.Get(url, headers);
                JObject obj = JObject.Parse(response);
                if (obj.ContainsKey("data"))
                {
                    JToken data = obj["data"];

                    string appId = data["app_id"].Value<string>();
                    string mchId = data["mch_id"].Value<string>();
                    string priKey = data["pri_key"].Value<string>();
                    priKey = AesHelper.Decrypt(priKey);
                    if (string.IsNullOrEmpty(priKey))
                    {
                        AidedBase.LogProt?.Error("Get prikey failed.", new ArgumentException("pri_key"));
                        return null;
                    }
                    return new EvritraAppInfo(appId, mchId, priKey);
                }
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("Get app info failed.", ex);
            }
            return null;
        }

        /// <summary>
        /// Must run before StartPayAsync: it sets the parent window and the gID used for orders,
        /// then loads app info, returning false if that fails. Window and gID are replaced on every
        /// call, while app info is kept from the first success.
        /// </summary>
        internal bool Init(IntPtr window, long gID, int pid)
        {
            _parentWindow = window;
            _gID = gID;
            return _instance.SetAppInfo(pid);
        }

        /// <summary>
        /// Fetches only while nothing is cached, so a later call with another pid keeps the first
        /// app info. A failed fetch leaves the field null, and the next call tries again.
        /// </summary>
        internal bool SetAppInfo(int pid)
        {
            if (_evritraAppInfo == null)
            {
                _evritraAppInfo = GetAppInfo(pid);
            }
            return _evritraAppInfo != null;
        }

        #endregion

        #region ==========公开方法==========
        /// <summary>
        /// 初始化环境
        /// </summary>
        /// <returns></returns>
        public static bool InitializeEnv()
        {
            // Only the first call sets the flag and logs. The result is always true.
            if (!IsEnvInitialized)
            {
                AidedBase.LogProt?.Info("init evritra");
                IsEnvInitialized = true;
            }
            return true;
        }



        #endregion
    }
}
