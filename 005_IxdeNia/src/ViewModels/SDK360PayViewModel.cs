/*
 * Drives a QR-code payment window: it shows the price, product name and a QR image decoded from a
 * base64 data string, then watches the order until it ends. A five-minute timer marks the code
 * expired, and a background loop queries the order status every five seconds using the order
 * token. The loop starts on each SDK360_PayServer PaymentStatusChanged event and after a
 * successful QR refresh, and every start cancels the previous loop through _pollingTokenSource.
 * Success closes the window and opens the order details; a repeated failure code, expiry or a
 * network error shows a toast. DestroyTimerResource sets _isStopFlag, which stops the loop and
 * tells the close commands an outcome was reached.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Threading;
using System.Timers;
using IxdeNia.Services;
using IxdeNia.Models;
using IxdeNia.Helpers;
using IxdeNia.Helpers.Context;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using TS.Base;
using Newtonsoft.Json;

namespace IxdeNia.ViewModels
{
    public class SDK360PayViewModel : ContextBase
    {
        #region Fields

        /// <summary>
        /// Start of the current payment page; reset each time the expiry timer is created and
        /// passed to the success analytics as the base for the payment time.
        /// </summary>
        private DateTime _dateTime = DateTime.Now;
        /// <summary>
        /// Token the poller queries order status with; while it is empty, each poll pass only waits
        /// five seconds.
        /// </summary>
        private String _orderToken = "";
        private Window _thisWin;
        /// <summary>
        /// Set by DestroyTimerResource and cleared only by InitializePolling; the poll loop stops
        /// at its next check once it is set, and the close commands skip the failure analytics when
        /// it is already true.
        /// </summary>
        private bool _isStopFlag;
        /// <summary>
        /// Fires after five minutes to mark the QR code expired; a new timer is made on every page
        /// initialisation.
        /// </summary>
        private System.Timers.Timer _flushQRCodeTimer;
        /// <summary>
        /// Measures how long the newest poll loop has run; restarted by each
        /// PollingOrderInformation call and frozen by DestroyTimerResource.
        /// </summary>
        private Stopwatch _timeoutWatcher;
        /// <summary>
        /// Source of the token held by the newest poll loop, kept so the next start can cancel it.
        /// </summary>
        private CancellationTokenSource _pollingTokenSource;

        private string _toBePaidPrice;
        private byte[] _imageQRCode;
        private string _buyProductName;
        private string _paymentMethodsText = Application.Current.TryFindResource("TSChinesePurchase_ID220921043").ToString();
        private bool _isAlipayShow = true;
        private bool _isWechatShow = true;
        private bool _isWinMaskShow;
        private bool _isQRCodeMaskShow;
        private bool _isQRCodeFlush;

        /// <summary>
        /// Which toast the window shows, with ToastType.None hiding it; network errors, expiry,
        /// repeated order failure and a failed refresh each set their own value.
        /// </summary>
        private ToastType _currentModeType;
        #endregion

        #region Constants
        private const int POLLING_INTERVAL_MS = 5000; // 轮询间隔5秒
        private const int MAX_TIMEOUT_MINUTES = 5;     // 最大轮询时间5分钟
        /// <summary>
        /// Codes are compared as strings with what PayYesOrderDetailSever reports; any code other
        /// than these three just waits for the next poll.
        /// </summary>
        private const string STATUS_SUCCESS = "200";
        private const string STATUS_NETWORK_ERROR = "000";
        private const string STATUS_ORDER_FAILED = "1004";
        #endregion

        #region Properties
        /// <summary>
        /// Read straight from TSResourceResetHelper on each access, with no change notification, as
        /// MaskCornerRadius is too.
        /// </summary>
        public double _titleHeight
        {
            get { return TSResourceResetHelper.TitleHeight; }
        }
        public CornerRadius MaskCornerRadius
        {
            get
            {
                return TSResourceResetHelper.WinCornerRadius;
            }
        }
        public string PaymentMethodsText
        {
            get
            {
                return _paymentMethodsText;
            }
            set
            {
                _paymentMethodsText = value;

                OnPropertyChanged("PaymentMethodsText");
            }
        }
        public string ToBePaidPrice
        {
            get
            {
                return _toBePaidPrice;
            }
            set
            {
                _toBePaidPrice = value;

                OnPropertyChanged("ToBePaidPrice");
            }
        }
        public byte[] ImageQRCode
        {
            get
            {
                return _imageQRCode;
            }
            set
            {
                _imageQRCode = value;

                OnPropertyChanged("ImageQRCode");
            }
        }
        public string BuyProductName
        {
            get
            {
                return _buyProductName;
            }
            set
            {
                _buyProductName = value;

                OnPropertyChanged("BuyProductName");
            }
        }
        public bool IsAlipayShow
        {
            get
            {
                return _isAlipayShow;
            }
            set
            {
                _isAlipayShow = value;

                OnPropertyChanged("IsAlipayShow");
            }
        }
        public bool IsWechatShow
        {
            get
            {
                return _isWechatShow;
            }
            set
            {
                _isWechatShow = value;

                OnPropertyChanged("IsWechatShow");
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
        /// <summary>
        /// Covers the QR code once the expiry timer fires; a successful refresh clears it again.
        /// </summary>
        public bool IsQRCodeMaskShow
        {
            get { return _isQRCodeMaskShow; }
            set
            {
                _isQRCodeMaskShow = value;
                OnPropertyChanged("IsQRCodeMaskShow");
            }
        }
        /// <summary>
        /// True while QRCodeFlushRetry is running; cleared when it finishes, whether the new order
        /// was made or not.
        /// </summary>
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

        #region Constructor

        /// <summary>
        /// The window is stored before initialisation so the log line and the later close on
        /// success can reach it. Polling does not start here; it waits for a PaymentStatusChanged
        /// event.
        /// </summary>
        public SDK360PayViewModel(string amount, string goodsName, string qrcode,string token, Window window)
        {
            _thisWin = window;
            InitPayPageData(amount, goodsName, qrcode, token);
        }

        #endregion

        #region RelayCommand

        /// <summary>
        /// Tears the payment down before closing: the failure reason is recorded only when nothing
        /// has stopped the flow yet, the pending order and payment wait are cancelled, the timers
        /// stop, and the handler is removed so status events no longer start poll loops for this
        /// closed window.
        /// </summary>
        public RelayCommand<Window> WinClose
        {
            get
            {
                return new RelayCommand<Window>(p =>
                {
                    if (_isStopFlag == false)
                    {
                        GAHelpers.GAPayFailedReason("OtherError");
                    }
                    SDK360_PayServer.Instance.CancelOrder();
                    SDK360_PayServer.Instance.CancelWaitAsyncPayment();

                    DestroyTimerResource();
                    SDK360_PayServer.Instance.PaymentStatusChanged -= Instance_PaymentStatusChanged;
                    GAHelpers.GACloseBuyDialog("ClosePaymentPage");
                    p.Close();
                });
            }
        }

        public RelayCommand WinFeedBack
        {
            get
            {
                return new RelayCommand(() =>
                {
                    TSChinesePurchaseInitHelper.FeedBack();
                });
            }
        }
        /// <summary>
        /// Same refresh as RefreshPayMes, but it also records a refresh analytics event first.
        /// </summary>
        public RelayCommand QRCodeFlushBtn
        {
            get
            {
                return new RelayCommand(() =>
                {
                    GAHelpers.GARefreshQRCode();
                    QRCodeFlushRetry();
                });
            }
        }
        public RelayCommand CloseToast
        {
            get
            {
                return new RelayCommand(() =>
                {
                    CurrentModeType = ToastType.None;
                });
            }
        }
        
        public RelayCommand RefreshPayMes
        {
            get
            {
                return new RelayCommand(() =>
                {
                    AidedBase.LogProt?.Info("Refreshing payment data");
                    QRCodeFlushRetry();
                });
            }
        }
        /// <summary>
        /// Asks the user to confirm leaving. Declining removes the mask and leaves the timer and
        /// polling running. Confirming tears the payment down as WinClose does, closes the window,
        /// empties AidedBase.OldParamenter and reopens the purchase dialog. Any exception is only
        /// logged.
        /// </summary>
        public RelayCommand<Window> ReturnComboView
        {
            get
            {
                return new RelayCommand<Window>(p =>
                {
                    try
                    {
                        AidedBase.LogProt?.Info("Returning to price combo view");
                        // The mask dims the window while the confirm dialog is open.
                        IsWinMaskShow = true;
                        bool isOutBuy = TSChinesePurchaseBaseHelper.ShowMassageDialog(p, "IsOutBuy");
                        if (isOutBuy == false)
                        {
                            GAHelpers.GAReturnButtonClicks("KeepPaying");
                            IsWinMaskShow = false;
                            return;
                        }
                        // Set failure reason
                        if (_isStopFlag == false)
                        {
                            GAHelpers.GAPayFailedReason("OtherError");
                        }
                        GAHelpers.GAReturnButtonClicks("ConfirmBack");
                        DestroyTimerResource();
                        SDK360_PayServer.Instance.PaymentStatusChanged -= Instance_PaymentStatusChanged;
                        SDK360_PayServer.Instance.CancelOrder();
                        SDK360_PayServer.Instance.CancelWaitAsyncPayment();

                        p.Close();
                        AidedBase.OldParamenter = new Dictionary<string, object>();
                        TSChinesePurchaseBaseHelper.ShowPurchaseDialog(false);
                    }
                    catch (Exception e)
                    {
                        AidedBase.LogProt?.Error("Error returning to combo view:", e);
                    }
                });
            }
        }
        #endregion
        #region Method

        /// <summary>
        /// 初始化
        /// </summary>
        public void InitPayPageData(string amount, string goodsName, string qrcode,string token)
        {
            // Also runs again after a successful refresh, so each step overwrites earlier state:
            // the token is replaced, both QR flags cleared and a new expiry timer started. A
            // failure at any step is only logged, and the steps after it do not run.
            try
            {
                AidedBase.LogProt?.Info($"Window loaded. ThisWin is: {_thisWin}");
                _orderToken = "";
                ToBePaidPrice = amount;
                BuyProductName = goodsName;
                _orderToken = token;
                ImageQRCode = CreateQRCodeBtye(qrcode);
                IsQRCodeMaskShow = false;
                IsQRCodeFlush = false;
                AidedBase.LogProt?.Info("Payment initialization started");
                
                // Removing before adding keeps this instance subscribed exactly once, however many
                // times initialisation runs.
                SDK360_PayServer.Instance.PaymentStatusChanged -= Instance_PaymentStatusChanged;
                SDK360_PayServer.Instance.PaymentStatusChanged += Instance_PaymentStatusChanged;
                QRCodeOverdueThread();
                AidedBase.LogProt?.Info("Payment initialization completed");
            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("Payment initialization failed:", e);
            }
        }
        /// <summary>
        /// Ticket and status are ignored; any change triggers a fresh poll loop in place of the last.
        /// </summary>
        private void Instance_PaymentStatusChanged(uint ticket, PayStatus status)
        {
            PollingOrderInformation();
        }
        /// <summary>
        /// Takes the base64 part of a data string: for "data:image/png;base64,AAAA", IndexOf finds
        /// "64," at 19, so decoding starts at 22. If "64," is missing, IndexOf gives -1 and
        /// decoding starts at index 2. Null or empty input, or a decode error, yields an empty
        /// array, never null.
        /// </summary>
        private byte[] CreateQRCodeBtye(string body)
        {
            try
            {
                if (string.IsNullOrEmpty(body))
                {
                    return new byte[0];
                }
                int srcindex = body.IndexOf("64,") + 3;
                return Convert.FromBase64String(body.Substring(srcindex, body.Length - srcindex));
            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("Error creating QR code:", e);
                return new byte[0];
            }
        }
        #region Order Status Polling Methods

        /// <summary>
        /// Interval 300000 ms is five minutes. AutoReset is true, but the handler calls
        /// DestroyTimerResource, which stops this timer, so it fires once. The handler runs on a
        /// thread-pool thread, sets the expiry toast only when no other toast is showing, and by
        /// setting _isStopFlag also ends the poll loop.
        /// </summary>
        private void QRCodeOverdueThread()
        {
            try
            {
                _dateTime = DateTime.Now;
                _flushQRCodeTimer = new System.Timers.Timer();
                _flushQRCodeTimer.AutoReset = true;
                _flushQRCodeTimer.Interval = 300000;
                _flushQRCodeTimer.Elapsed += new System.Timers.ElapsedEventHandler((b, q) =>
                {
                    AidedBase.LogProt?.Info("QR code expiration thread initialized");
                    GAHelpers.GAPaymentTimeOut();
                    if (CurrentModeType == ToastType.None)
                    {
                        CurrentModeType = ToastType.PayDelayFeedBack;
                    }
                    IsQRCodeMaskShow = true;
                    DestroyTimerResource();
                });
                _flushQRCodeTimer.Enabled = true;
                _flushQRCodeTimer.Start();
            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("Error in QR code expiration thread:", e);
            }
        }
        /// <summary>
        /// Replaces the current order with a new one on a background task: the old order is
        /// cancelled, and after a two-second pause ProcessSyncPayment(true) is asked for a new one.
        /// The try only covers starting the task, not its body.
        /// </summary>
        public void QRCodeFlushRetry()
        {
            try
            {
                CurrentModeType = ToastType.None;
                var flushStartTime = DateTime.Now;
                IsQRCodeFlush = true;
                Task.Run(() =>
                {
                    SDK360_PayServer.Instance.CancelOrder();
                    Thread.Sleep(2000);
                    if (SDK360_PayServer.Instance.ProcessSyncPayment(true))
                    {
                        Application.Current.Dispatcher.Invoke(()=>
                        {
                            GAHelpers.GAReloadQRCodeTime(flushStartTime);
                            // Stops the old expiry timer before InitPayPageData creates the next
                            // one; this also sets _isStopFlag until PollingOrderInformation clears
                            // it below.
                            DestroyTimerResource();
                            
                            // Amount is divided by 100 and shown with two decimals, so 1990
                            // becomes "19.90". These locals only carry the new values into
                            // InitPayPageData, which sets the bound properties and the token
                            // field.
                            string _toBePaidPrice = ( SDK360_PayServer.Instance.ProductInfo.Data.Body.Amount / (double)100).ToString("F2");
                            String _buyProductName = SDK360_PayServer.Instance.ProductInfo.Data.GoodsName;
                            string _orderToken = SDK360_PayServer.Instance.ProductInfo.Data.Token;
                            string _imageQRCode = SDK360_PayServer.Instance.GetBase64QRCode(SDK360_PayServer.Instance.OrderInfo.wszQrCode);
                            InitPayPageData(_toBePaidPrice, _buyProductName, _imageQRCode, _orderToken);
                            PollingOrderInformation();
                            IsQRCodeMaskShow = false;
                            IsQRCodeFlush = false;
                        });
                        
                    }
                    else
                    {
                        // The old order was already cancelled above; here only the Refresh toast
                        // is shown and the refresh flag cleared.
                        CurrentModeType = ToastType.Refresh;
                        IsQRCodeFlush = false;
                    }
                    
                });
            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("Error refreshing QR code:", e);
            }
        }



        /// <summary>
        /// 轮询查询订单信息
        /// </summary>
        public void PollingOrderInformation()
        {
            try
            {
                AidedBase.LogProt?.Info("Start polling order information");
                // Restarting the stopwatch and clearing the stop flag is what lets a new loop run
                // after DestroyTimerResource had stopped the previous one.
                InitializePolling();
                // A new loop cancels the one before it, so one loop polls at a time; a loop also
                // stops through _isStopFlag, the timeout or a final status.
                _pollingTokenSource?.Cancel();
                var cancellationTokenSource = new CancellationTokenSource();
                _pollingTokenSource = cancellationTokenSource;
                var token = cancellationTokenSource.Token;
                // StartNew with an async lambda returns once the first await is reached, and the
                // returned task is not observed, so PollOrderStatus has to catch its own
                // exceptions, which it does.
                Task.Factory.StartNew(async () => await PollOrderStatus(token),
                    token,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error($"Failed to initialize order polling: {ex.Message}", ex);
            }
        }

        private void InitializePolling()
        {
            _timeoutWatcher = new Stopwatch();
            _timeoutWatcher.Start();
            _isStopFlag = false;
        }

        private async Task PollOrderStatus(CancellationToken token)
        {
            // Elapsed.Minutes is the whole-minute part of the elapsed time, so with a limit of 5
            // the loop keeps running through 5:59 and leaves at 6:00. Each pass checks for stop,
            // waits while the token is empty, then passes the status through the network, failure
            // and success handlers in that order.
            try
            {
                // A loop started earlier sees the same reset stopwatch and flag, but its token is
                // cancelled, so it stops at its next check.
                while (_timeoutWatcher.Elapsed.Minutes <= MAX_TIMEOUT_MINUTES)
                {
                    if (ShouldStopPolling(token)) return;
                    if (await HandleEmptyToken(token)) continue;

                    try
                    {
                        string orderResult = await GetOrderStatus(token);
                        if (ShouldStopPolling(token)) return;

                        if (await HandleNetworkError(orderResult, token)) continue;
                        if (await HandleOrderFailure(orderResult, token)) return;
                        if (await HandleOrderSuccess(orderResult)) return;
                    }
                    catch (Exception ex)
                    {
                        HandlePollingError(ex);
                    }
                    // Once the token is cancelled, Task.Delay throws TaskCanceledException; that
                    // ends the loop through the outer catch, where it is logged, and HandleTimeout
                    // is not reached.
                    await Task.Delay(POLLING_INTERVAL_MS, token);
                }
                // Reached only when the loop condition fails, never after a return.
                HandleTimeout();
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("Error occurred during order polling: " + ex.Message, ex);
            }
        }

        private bool ShouldStopPolling(CancellationToken token)
        {
            return _isStopFlag || token.IsCancellationRequested;
        }

        /// <summary>
        /// Returning true makes the caller continue, so the loop waits for a token, such as one set
        /// by a refresh, without querying.
        /// </summary>
        private async Task<bool> HandleEmptyToken(CancellationToken token)
        {
            if (String.IsNullOrEmpty(_orderToken))
            {
                AidedBase.LogProt?.Info("Order Token is empty");
                await Task.Delay(POLLING_INTERVAL_MS, token);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Nothing is awaited here: the status lookup runs on the polling thread and blocks it
        /// until it returns, and the token parameter is not used.
        /// </summary>
        private async Task<string> GetOrderStatus(CancellationToken token)
        {
            return PayYesOrderDetailSever.GetInstance(_orderToken).StatusCode;
        }

        /// <summary>
        /// A network-error code shows the internet toast and waits before the next try. Any other
        /// code clears that toast, and only that one, so other toasts stay up.
        /// </summary>
        private async Task<bool> HandleNetworkError(string orderResult, CancellationToken token)
        {
            if (orderResult == STATUS_NETWORK_ERROR)
            {
                CurrentModeType = ToastType.InternetError;
                await Task.Delay(POLLING_INTERVAL_MS, token);
                return true;
            }

            if (CurrentModeType == ToastType.InternetError)
            {
                CurrentModeType = ToastType.None;
            }
            return false;
        }

        /// <summary>
        /// A first failure code is checked once more with a second query. If the second result
        /// differs, false comes back and the caller keeps the original code, which matches neither
        /// success nor failure, so the loop waits and polls again.
        /// </summary>
        private async Task<bool> HandleOrderFailure(string orderResult, CancellationToken token)
        {
            if (orderResult == STATUS_ORDER_FAILED)
            {
                if (ShouldStopPolling(token)) return true;

                orderResult = await GetOrderStatus(token);
                if (ShouldStopPolling(token)) return true;

                if (orderResult == STATUS_ORDER_FAILED)
                {
                    CurrentModeType = ToastType.OrderFailedFeedBack;
                    DestroyTimerResource();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Success needs both the 200 code and order details from PayYesOrderDetailSever. The
        /// handler is removed first so later status events do not start another loop over a
        /// finished order.
        /// </summary>
        private async Task<bool> HandleOrderSuccess(string orderResult)
        {
            if (orderResult == STATUS_SUCCESS &&
                PayYesOrderDetailSever.OrderInformation != null)
            {
                SDK360_PayServer.Instance.PaymentStatusChanged -= Instance_PaymentStatusChanged;
                await ProcessSuccessfulOrder();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Analytics and timer teardown run on the polling thread; closing the windows and showing
        /// the order dialog go to the UI thread and are awaited.
        /// </summary>
        private async Task ProcessSuccessfulOrder()
        {
            AidedBase.LogProt?.Info($"Order details: {PayYesOrderDetailSever.OrderInformation?.CustomOid}");

            RecordSuccessfulPayment();
            DestroyTimerResource();

            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                _thisWin?.Close();
                TSChinesePurchaseBaseHelper.ClosePurchaseDialog();
                TSChinesePurchaseBaseHelper.ShowPayOrderInformationDialog(PayYesOrderDetailSever.OrderInformation);
            });
        }

        private void RecordSuccessfulPayment()
        {
            GAHelpers.GAPaymentSuccessful();
            GAHelpers.GAPayGoodsInfo(AidedBase.HttpComboGA);
            // PlatformType 1 is reported as WeChat; any other value, or missing order details, as
            // Alipay.
            GAHelpers.GAPaymentMethodOfSuc(PayYesOrderDetailSever.OrderInformation?.PlatformType == 1 ? "WeChatPay" : "Alipay");
            GAHelpers.GAPaySucTime(_dateTime);
        }

        /// <summary>
        /// An exception in one pass shows the internet toast without ending the loop; that pass
        /// still waits five seconds before the next.
        /// </summary>
        private void HandlePollingError(Exception ex)
        {
            AidedBase.LogProt?.Error($"Error occurred while polling order status: {ex.Message}", ex);
            CurrentModeType = ToastType.InternetError;
        }

        /// <summary>
        /// Checks the same minute part again before stopping the timers.
        /// </summary>
        private void HandleTimeout()
        {
            if (_timeoutWatcher.Elapsed.Minutes > MAX_TIMEOUT_MINUTES)
            {
                AidedBase.LogProt?.Info("Order polling timeout");
                DestroyTimerResource();
            }
        }
        #endregion

        /// <summary>
        /// Can run many times from any path: it only sets the stop flag and stops the timer and
        /// stopwatch, whose null checks cover calls before they exist. It does not cancel
        /// _pollingTokenSource, so a running loop ends through the flag at its next check.
        /// </summary>
        public void DestroyTimerResource()
        {
            try
            {
                AidedBase.LogProt?.Info("DestroyTimerResource Start");
                _isStopFlag = true;
                _flushQRCodeTimer?.Stop();
                _timeoutWatcher?.Stop();
            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("DestroyTimerResource Faild:", e);
            }
        }
        #endregion
    }
}
