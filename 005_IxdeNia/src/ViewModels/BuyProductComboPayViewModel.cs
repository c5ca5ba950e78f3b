/*
 * Runs the QR-code payment page for a web-shop cart. Choosing Alipay or WeChat calls
 * ChoosePaymentType, and the constructor makes one choice straight away. ChoosePaymentType fetches
 * the code on a worker task; back on the UI thread it shows the code, starts a five-minute expiry
 * timer and starts the order polling loop. A reply is kept only while its payment type is still
 * the selected one, and each polling loop carries a generation number so that only the newest loop
 * acts. DestroyTimerResource is the shared stop: it sets _isStopFlag, which every loop checks, and
 * stops the timer; close, return, failure, timeout, success and each new request all call it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using IxdeNia.Helpers;
using IxdeNia.Helpers.Context;
using IxdeNia.Models;
using IxdeNia.Services;

namespace IxdeNia.ViewModels
{
    /// <summary>
    /// 官网购物车的扫码支付页：按所选支付方式向官网取二维码（ApiType.POST_QRCODE），
    /// 轮询订单（与 SDK360PayViewModel 相同的规则）直到支付、失败、超时或关闭
    /// </summary>
    public class BuyProductComboPayViewModel : ContextBase
    {
        /// <summary>
        /// Each poll sleeps this long first, so the first check comes five seconds after the code
        /// is shown.
        /// </summary>
        private const int POLLING_INTERVAL_MS = 5000;
        private const int MAX_TIMEOUT_MINUTES = 5;
        /// <summary>
        /// 300000 ms is five minutes; after that the code is masked and polling stops.
        /// </summary>
        private const int QRCODE_EXPIRY_MS = 300000;
        /// <summary>
        /// Type 1 is WeChat; any other type in the method list is treated as Alipay.
        /// </summary>
        private const int WECHAT_PAYMENT_TYPE = 1;

        private readonly ShoppingCart _cart;
        private readonly Window _thisWin;
        /// <summary>
        /// Page-open time, which is sent later with the success analytics.
        /// </summary>
        private readonly DateTime _dateTime = DateTime.Now;
        private readonly int _alipayType;
        private int _paymentType;
        /// <summary>
        /// Raised by each PollingOrderInformation; a loop whose number no longer matches exits.
        /// </summary>
        private int _pollingGeneration;
        /// <summary>
        /// Starts as true, so closing the page before any polling has begun records no failure
        /// reason.
        /// </summary>
        private volatile bool _isStopFlag = true;
        private System.Timers.Timer _flushQRCodeTimer;

        private byte[] _imageQRCode;
        private bool _isAlipayChecked;
        private bool _isWechatChecked;
        private bool _isWinMaskShow;
        private bool _isQRCodeMaskShow;
        private bool _isQRCodeFlush;
        private ToastType _currentModeType;

        public BuyProductComboPayViewModel(ShoppingCart cart, List<PaymentMethod> payment, Window view)
        {
            _cart = cart ?? new ShoppingCart();
            _thisWin = view;
            List<PaymentMethod> methods = payment ?? new List<PaymentMethod>();
            // An empty list shows both options. For example, types {1, 3} show both and keep 3 as
            // the Alipay type, while {1} alone hides Alipay and selects WeChat. With no type other
            // than 1, the Alipay type stays at 2.
            IsWechatShow = methods.Count == 0 || methods.Any(m => m.Type == WECHAT_PAYMENT_TYPE);
            PaymentMethod alipay = methods.FirstOrDefault(m => m.Type != WECHAT_PAYMENT_TYPE);
            IsAlipayShow = methods.Count == 0 || alipay != null;
            _alipayType = alipay?.Type ?? 2;
            // Two decimals in the current culture; for example, 99.5 becomes 99.50.
            ToBePaidPrice = _cart.TotalPrice.ToString("F2");
            BuyProductName = _cart.GoodsName;
            PaymentMethodsText = Application.Current.TryFindResource("TSChinesePurchase_ID220921043")?.ToString();
            // Setting the checked property runs ChoosePaymentType, so the first QR request starts
            // from within the constructor.
            if (IsAlipayShow)
            {
                IsAlipayChecked = true;
            }
            else
            {
                IsWechatChecked = true;
            }
        }

        #region Bindings
        public double _titleHeight
        {
            get { return TSResourceResetHelper.TitleHeight; }
        }

        public CornerRadius MaskCornerRadius
        {
            get { return TSResourceResetHelper.WinCornerRadius; }
        }

        public string ToBePaidPrice { get; }

        public string BuyProductName { get; }

        public string PaymentMethodsText { get; }

        public bool IsPaymentMethodChoice
        {
            get { return true; }
        }

        public bool IsAlipayShow { get; }

        public bool IsWechatShow { get; }

        public bool IsAlipayChecked
        {
            get { return _isAlipayChecked; }
            set
            {
                _isAlipayChecked = value;
                OnPropertyChanged("IsAlipayChecked");
                // Only a true value fetches a code; clearing the flag does nothing more.
                if (value)
                {
                    ChoosePaymentType(_alipayType);
                }
            }
        }

        public bool IsWechatChecked
        {
            get { return _isWechatChecked; }
            set
            {
                _isWechatChecked = value;
                OnPropertyChanged("IsWechatChecked");
                if (value)
                {
                    ChoosePaymentType(WECHAT_PAYMENT_TYPE);
                }
            }
        }

        public byte[] ImageQRCode
        {
            get { return _imageQRCode; }
            set
            {
                _imageQRCode = value;
                OnPropertyChanged("ImageQRCode");
            }
        }

        public bool IsWinMaskShow
        {
            get { return _isWinMaskShow; }
            set
            {
                _isWinMaskShow = value;
                OnPropertyChanged("IsWinMaskShow");
            }
        }

        public bool IsQRCodeMaskShow
        {
            get { return _isQRCodeMaskShow; }
            set
            {
                _isQRCodeMaskShow = value;
                OnPropertyChanged("IsQRCodeMaskShow");
            }
        }

        public bool IsQRCodeFlush
        {
            get { return _isQRCodeFlush; }
            set
            {
                _isQRCodeFlush = value;
                OnPropertyChanged("IsQRCodeFlush");
            }
        }

        public ToastType CurrentModeType
        {
            get { return _currentModeType; }
            set
            {
                _currentModeType = value;
                OnPropertyChanged("CurrentModeType");
            }
        }
        #endregion

        #region RelayCommand
        public RelayCommand<Window> WinClose
        {
            get
            {
                return new RelayCommand<Window>(p =>
                {
                    // A running poll means the user is leaving an unpaid order, which is reported
                    // as OtherError before everything is stopped.
                    if (_isStopFlag == false)
                    {
                        GAHelpers.GAPayFailedReason("OtherError");
                    }
                    DestroyTimerResource();
                    GAHelpers.GACloseBuyDialog("ClosePaymentPage");
                    p.Close();
                });
            }
        }

        public RelayCommand WinFeedBack
        {
            get { return new RelayCommand(() => TSChinesePurchaseInitHelper.FeedBack()); }
        }

        public RelayCommand QRCodeFlushBtn
        {
            get
            {
                return new RelayCommand(() =>
                {
                    GAHelpers.GARefreshQRCode();
                    // Requests a new code for the current type; RefreshPayMes does the same
                    // without the analytics event.
                    ChoosePaymentType(_paymentType);
                });
            }
        }

        public RelayCommand RefreshPayMes
        {
            get { return new RelayCommand(() => ChoosePaymentType(_paymentType)); }
        }

        public RelayCommand CloseToast
        {
            get { return new RelayCommand(() => CurrentModeType = ToastType.None); }
        }

        public RelayCommand<Window> ReturnComboView
        {
            get
            {
                return new RelayCommand<Window>(p =>
                {
                    // The mask covers the page while the confirm dialog is open and is removed
                    // again if the user keeps paying.
                    IsWinMaskShow = true;
                    if (TSChinesePurchaseBaseHelper.ShowMassageDialog(p, "IsOutBuy") == false)
                    {
                        GAHelpers.GAReturnButtonClicks("KeepPaying");
                        IsWinMaskShow = false;
                        return;
                    }
                    if (_isStopFlag == false)
                    {
                        GAHelpers.GAPayFailedReason("OtherError");
                    }
                    GAHelpers.GAReturnButtonClicks("ConfirmBack");
                    DestroyTimerResource();
                    p.Close();
                    // The stored parameters are replaced with an empty dictionary before the price
                    // window is reopened.
                    AidedBase.OldParamenter = new Dictionary<string, object>();
                    // The price window was closed when this page opened; it is shown again once
                    // the dialogs in progress have returned.
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => TSChinesePurchaseBaseHelper.ShowPurchaseDialog(false)));
                });
            }
        }
        #endregion

        #region Method
        /// <summary>
        /// 取所选支付方式的二维码，然后开始计时与轮询
        /// </summary>
        private void ChoosePaymentType(int paymentType)
        {
            // Set before the request, so that a reply for an earlier choice can be recognised when
            // it returns.
            _paymentType = paymentType;
            // Stops the running timer and poll, so that neither outlives the code it belongs to.
            DestroyTimerResource();
            CurrentModeType = ToastType.None;
            IsQRCodeFlush = true;
            DateTime flushTime = DateTime.Now;
            Task.Run(() =>
            {
                string qrcode = RequestQRCode(paymentType);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsQRCodeFlush = false;
                    // Example: if the user picks Alipay and then WeChat quickly, the Alipay reply
                    // finds a different _paymentType and is dropped without a toast. Only a
                    // failure for the type that is still selected shows the Refresh toast.
                    if (string.IsNullOrEmpty(qrcode) || paymentType != _paymentType)
                    {
                        if (paymentType == _paymentType)
                        {
                            CurrentModeType = ToastType.Refresh;
                        }
                        return;
                    }
                    GAHelpers.GAReloadQRCodeTime(flushTime);
                    // Strips everything up to and including "64,", which is the data URI prefix
                    // added by GetBase64QRCode, and decodes the PNG bytes.
                    ImageQRCode = Convert.FromBase64String(qrcode.Substring(qrcode.IndexOf("64,") + 3));
                    IsQRCodeMaskShow = false;
                    QRCodeOverdueTimer();
                    PollingOrderInformation();
                });
            });
        }

        /// <summary>
        /// 官网二维码接口：回复 data.qrcode 为二维码内容，转为 PNG data URI；失败时为空
        /// </summary>
        private string RequestQRCode(int paymentType)
        {
            try
            {
                Dictionary<string, object> paramenter = new Dictionary<string, object>
                {
                    { "token", _cart.Token },
                    { "cart_id", _cart.CartId },
                    { "payment_type", paymentType }
                };
                Dictionary<string, string> headers = new Dictionary<string, string> { { "lang", "zh-cn" } };
                string response = HttpHelper.Instance.PostJson(ApiUrlServer.GetApiUrl(ApiType.POST_QRCODE), paramenter, headers);
                // Success needs status "200" and a non-empty data.qrcode. Anything else is logged,
                // reported as error_ plus the status, and returns an empty string.
                string status = AidedBase.ReadJsonObjectKey(response, "status");
                string data = AidedBase.ReadJsonObjectKey(response, "data");
                string qrText = data == "" ? "" : AidedBase.ReadJsonObjectKey(data, "qrcode");
                if (status != "200" || qrText == "")
                {
                    AidedBase.LogProt?.Info("Web shop QR code status:{0}", status);
                    GAHelpers.GAPayFailedReason("error_" + status);
                    return "";
                }
                // The QR text is rendered locally into a PNG data URI by the shared 360 service.
                return SDK360_PayServer.Instance.GetBase64QRCode(qrText);
            }
            catch (Exception e)
            {
                // An exception also gives an empty string, but no failure reason is sent.
                AidedBase.LogProt?.Error("RequestQRCode:", e);
                return "";
            }
        }

        private void QRCodeOverdueTimer()
        {
            // A one-shot timer; its Elapsed handler runs on a thread-pool thread.
            _flushQRCodeTimer = new System.Timers.Timer(QRCODE_EXPIRY_MS) { AutoReset = false };
            _flushQRCodeTimer.Elapsed += (sender, args) =>
            {
                GAHelpers.GAPaymentTimeOut();
                // An existing toast, such as a network error or an order failure, is kept; the
                // timeout notice only replaces None.
                if (CurrentModeType == ToastType.None)
                {
                    CurrentModeType = ToastType.PayDelayFeedBack;
                }
                IsQRCodeMaskShow = true;
                DestroyTimerResource();
            };
            _flushQRCodeTimer.Start();
        }

        /// <summary>
        /// 轮询订单：200 且有订单详情为支付成功；连续两次 1004 为订单失败；000 为网络异常；约6分钟后停止
        /// </summary>
        private void PollingOrderInformation()
        {
            // Any older loop sees a different number at its next check and returns.
            int generation = Interlocked.Increment(ref _pollingGeneration);
            _isStopFlag = false;
            Stopwatch timeoutWatcher = Stopwatch.StartNew();
            Task.Run(() =>
            {
                int failedCount = 0;
                // Elapsed.Minutes is only the minute part, so the loop keeps going through 5:59
                // and ends once six whole minutes have passed.
                while (timeoutWatcher.Elapsed.Minutes <= MAX_TIMEOUT_MINUTES)
                {
                    Thread.Sleep(POLLING_INTERVAL_MS);
                    // Checked after the sleep and again after the query, because a stop or a newer
                    // loop can begin during either, and the result must then be discarded.
                    if (_isStopFlag || generation != _pollingGeneration) return;
                    string status = PayYesOrderDetailSever.GetInstance(_cart.Token).StatusCode;
                    OrderInformation order = PayYesOrderDetailSever.OrderInformation;
                    if (_isStopFlag || generation != _pollingGeneration) return;
                    if (status == "000")
                    {
                        CurrentModeType = ToastType.InternetError;
                        // continue skips the failure counter, so it is neither reset nor raised:
                        // the statuses 1004, 000, 1004 still count as two in a row.
                        continue;
                    }
                    // The network toast clears on the first reply that is not 000.
                    if (CurrentModeType == ToastType.InternetError)
                    {
                        CurrentModeType = ToastType.None;
                    }
                    // Any status other than 1004 resets the count to zero.
                    failedCount = status == "1004" ? failedCount + 1 : 0;
                    if (failedCount >= 2)
                    {
                        CurrentModeType = ToastType.OrderFailedFeedBack;
                        DestroyTimerResource();
                        return;
                    }
                    // A 200 reply without order details keeps polling.
                    if (status == "200" && order != null)
                    {
                        ProcessSuccessfulOrder(order);
                        return;
                    }
                }
                // A timeout only logs and stops; no toast is set here.
                AidedBase.LogProt?.Info("Order polling timeout");
                DestroyTimerResource();
            });
        }

        private void ProcessSuccessfulOrder(OrderInformation order)
        {
            GAHelpers.GAPaymentSuccessful();
            GAHelpers.GAPayGoodsInfo(AidedBase.HttpComboGA);
            // PlatformType 1 is reported as WeChatPay, and any other value as Alipay.
            GAHelpers.GAPaymentMethodOfSuc(order.PlatformType == WECHAT_PAYMENT_TYPE ? "WeChatPay" : "Alipay");
            GAHelpers.GAPaySucTime(_dateTime);
            DestroyTimerResource();
            // Runs on the UI thread because this method is called from the polling task.
            Application.Current.Dispatcher.Invoke(() =>
            {
                _thisWin?.Close();
                TSChinesePurchaseBaseHelper.ClosePurchaseDialog();
                TSChinesePurchaseBaseHelper.ShowPayOrderInformationDialog(order);
            });
        }

        private void DestroyTimerResource()
        {
            // Polling loops notice the flag only after their current sleep or request ends.
            _isStopFlag = true;
            _flushQRCodeTimer?.Stop();
        }
        #endregion
    }
}
