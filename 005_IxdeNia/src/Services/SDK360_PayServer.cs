/*
 * Places a 360 QR-code payment in two stages: InitData stores the order parameters, then
 * ProcessSyncPayment posts them to the order endpoint and hands the reply's body to SDK360Pay,
 * which returns a ticket and the QR order info. WaitAsyncPaymentResult then blocks and queries
 * SDK360Pay for that ticket about once a second, raising PaymentStatusChanged on each change. It
 * returns when the status is no longer WaitPay, or after CancelWaitAsyncPayment is called from
 * another thread. Everything runs on the single Instance, so the stored parameters and the ticket
 * are shared by all callers, and CancelOrder acts on the ticket from the latest order.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using QRCoder;
using TS.Base;
using IxdeNia.Helpers.Context;
using IxdeNia.Models;

namespace IxdeNia.Services
{
    /// <summary>
    /// 360扫码支付：向官网购物车 /v1/cart 下单（回复带给SDK的订单 body），再由360支付SDK生成二维码并等待支付结果
    /// </summary>
    public class SDK360_PayServer
    {
        public delegate void PaymentStatusChangedHandler(uint ticket, PayStatus status);

        /// <summary>
        /// The first status query also waits this long, so no result is reported sooner than one
        /// second after waiting starts.
        /// </summary>
        private const int StatusIntervalMs = 1000;

        /// <summary>
        /// Order parameters are written only by InitData and are read by every ProcessSyncPayment,
        /// refreshes included.
        /// </summary>
        private int _cart;
        private int _siteId;
        private string _phone;
        private string _smsCode;
        private long _goodsId;
        private string _discountCode;
        /// <summary>
        /// Ticket from the last CreateOrder; zero is treated as failure.
        /// </summary>
        private uint _ticket;
        /// <summary>
        /// Volatile because the blocking wait loop can only be ended by a write from another
        /// thread.
        /// </summary>
        private volatile bool _isWaitCancelled;

        /// <summary>
        /// 宿主选择了360支付渠道（InitializeEnv）
        /// </summary>
        public static bool IsEnvInitialized { get; private set; }

        public static SDK360_PayServer Instance { get; } = new SDK360_PayServer();

        /// <summary>
        /// 下单接口的回复（金额、商品名、订单 token）
        /// </summary>
        public OrderResponse ProductInfo { get; private set; }

        /// <summary>
        /// SDK 生成的订单（二维码内容）
        /// </summary>
        public PayOrderInfo OrderInfo { get; private set; }

        /// <summary>
        /// 下单接口有回复时通知（非刷新）
        /// </summary>
        public event EventHandler<OrderResponse> ProductInfoReceived;

        /// <summary>
        /// SDK 报告的订单状态变化
        /// </summary>
        public event PaymentStatusChangedHandler PaymentStatusChanged;

        private SDK360_PayServer()
        {
        }

        public static bool InitializeEnv()
        {
            if (!IsEnvInitialized)
            {
                AidedBase.LogProt?.Info("init 360 pay");
                IsEnvInitialized = true;
            }
            return true;
        }

        /// <summary>
        /// 初始化支付SDK
        /// </summary>
        public static bool Initialize()
        {
            return SDK360Pay.Initialize();
        }

        public void InitData(int cart, int siteId, string phone, string smsCode, long goodsId, string discountCode)
        {
            _cart = cart;
            _siteId = siteId;
            _phone = phone;
            _smsCode = smsCode;
            _goodsId = goodsId;
            _discountCode = discountCode ?? "";
        }

        /// <summary>
        /// 下单并生成二维码；刷新时重用 InitData 的参数，不再通知 ProductInfoReceived。
        /// 请求出错时，提交抛给调用方（提交失败提示），刷新返回 false
        /// </summary>
        public bool ProcessSyncPayment(bool refresh = false)
        {
            try
            {
                Dictionary<string, object> paramenter = new Dictionary<string, object>
                {
                    { "cart", _cart },
                    { "site_id", _siteId },
                    { "goods_id", _goodsId },
                    { "phone", _phone },
                    { "sms_code", _smsCode },
                    { "discount_code", _discountCode }
                };
                Dictionary<string, string> headers = new Dictionary<string, string> { { "lang", "zh-cn" } };
                string response = HttpHelper.Instance.PostJson(ApiUrlServer.GetApiUrl(ApiType.GET_ORDER), paramenter, headers);
                ProductInfo = JsonConvert.DeserializeObject<OrderResponse>(response);
                // A null parse result returns false before any event is raised, even on a first
                // submit.
                if (ProductInfo == null)
                {
                    return false;
                }
                // On a first submit, listeners get the reply even when its status is an error,
                // because this runs before the status check.
                if (!refresh)
                {
                    ProductInfoReceived?.Invoke(this, ProductInfo);
                }
                if (ProductInfo.Status != 200 || ProductInfo.Data?.Body == null)
                {
                    AidedBase.LogProt?.Info("360 order status:{0} {1}", ProductInfo.Status, ProductInfo.Msg);
                    return false;
                }
                PayOrderInfo orderInfo;
                // The body is serialized back to JSON for the SDK, and the returned ticket
                // replaces the previous one, so CancelOrder and later waits use it.
                _ticket = SDK360Pay.CreateOrder(JsonConvert.SerializeObject(ProductInfo.Data.Body), out orderInfo);
                OrderInfo = orderInfo;
                return _ticket != 0;
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("ProcessSyncPayment:", ex);
                // A first submit passes the exception on to the caller; a refresh swallows it and
                // reports false.
                if (!refresh) throw;
                return false;
            }
        }

        /// <summary>
        /// 二维码图片：PNG 的 base64 data URI
        /// </summary>
        public string GetBase64QRCode(string qrText)
        {
            // A null text is encoded as an empty string.
            using (QRCodeGenerator generator = new QRCodeGenerator())
            using (QRCodeData data = generator.CreateQrCode(qrText ?? "", QRCodeGenerator.ECCLevel.M))
            {
                // 8 pixels per module; the PNG bytes are put after a data URI prefix, which
                // BuyProductComboPayViewModel strips again before decoding.
                byte[] png = new PngByteQRCode(data).GetGraphic(8);
                return "data:image/png;base64," + Convert.ToBase64String(png);
            }
        }

        /// <summary>
        /// 阻塞等待SDK的支付结果，状态每次变化时通知 PaymentStatusChanged；取消等待或订单结束时返回
        /// </summary>
        public void WaitAsyncPaymentResult()
        {
            // Copied once, so a new order placed during the wait does not change which ticket is
            // queried.
            uint ticket = _ticket;
            // Because the flag is reset here, a cancel requested before this call has no effect.
            _isWaitCancelled = false;
            PayStatus last = PayStatus.None;
            while (!_isWaitCancelled)
            {
                Thread.Sleep(StatusIntervalMs);
                PayStatus status = SDK360Pay.QueryStatus(ticket);
                // last starts at None, so the first status that differs from None is reported, and
                // a None status returns without any event.
                if (status != last)
                {
                    last = status;
                    PaymentStatusChanged?.Invoke(ticket, status);
                }
                // Any status other than WaitPay ends the wait. A cancel that arrives during the
                // sleep still lets one more query and event run.
                if (status != PayStatus.WaitPay)
                {
                    return;
                }
            }
        }

        public void CancelOrder()
        {
            SDK360Pay.CancelOrder(_ticket);
        }

        public void CancelWaitAsyncPayment()
        {
            _isWaitCancelled = true;
        }
    }
}
