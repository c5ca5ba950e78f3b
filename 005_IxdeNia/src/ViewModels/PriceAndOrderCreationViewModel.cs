/*
 * Runs a purchase window. It loads product combos into a list shown three per page and slides that
 * list between pages. It checks a phone number, a six-digit verification code and an optional
 * discount code, then submits an order through one of three payment paths. The constructor calls
 * InitProduct, which fills GetProductCombos and ProductPageNum on a background task and moves
 * CurrentModeType from Loading to None or Refresh. LeftPageChoose and RightPageChoose shift
 * CurrentMargin by _marginNumber per item and only then update _currentPage. A submit needs
 * FetchVerifyCode to have run first. Failures go through SubmitBuyFailed, which re-enables the
 * submit button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Text.RegularExpressions;
using System.Timers;

using IxdeNia.Models;
using IxdeNia.Views;
using IxdeNia.Helpers;
using IxdeNia.Helpers.Context;
using IxdeNia.Services;
using System.Runtime.CompilerServices;
namespace IxdeNia.ViewModels
{
    //PriceAndOrderCreation的ViewModle
    public class PriceAndOrderCreationViewModel : ContextBase
    {

        #region 初始化
        
        //order的圆角控件
        public int OrderCornerRadius
        {
            get
            {
                return 5;
            }
        }
        /// <summary>
        /// Reads the shared title height from TSResourceResetHelper on every get. As a getter-only
        /// property it never raises a change notification.
        /// </summary>
        public double _titleHeight { get { return TSResourceResetHelper.TitleHeight; } }
        public CornerRadius ImageCornerRadius
        {
            get
            {
                // Keeps the window's top-left and bottom-right radii and squares the other two
                // corners.
                return new CornerRadius(TSResourceResetHelper.WinCornerRadius.TopLeft, 0, 0, TSResourceResetHelper.WinCornerRadius.BottomRight);
            }

        }
        public CornerRadius MaskCornerRadius
        {
            get
            {
                return TSResourceResetHelper.WinCornerRadius;
            }
        }

        //Jsonbanner控制区域
        public bool IsTestShowText
        {
            get
            {
                // Mirrors AidedBase.ApiIsTest on each read.
                return AidedBase.ApiIsTest;
            }
        }
        public bool ImageControl
        {
            get
            {
                // True exactly when a banner is configured; a null banner gives false.
                if (TSResourceResetHelper.OrderPriceWinBanner == null)
                    return false;
                return true;
            }
        }
        //每页的下级用来获控制平滑移动
        private readonly int _marginNumber = 248;



        //鼠标确定改变第一页情况确定
        private bool _isFristPage = true;
        /// <summary>
        /// While this is false, OrderPageChoose ignores page requests. The arrow commands clear it
        /// around their own page change.
        /// </summary>
        private bool _isSelectedPage = true;
        //初始总共有多少页
        private int _maxPage = 1;
        //当前切换到几页
        private int _currentPage = 1;

        //购买同意底价政策
        private bool _isAcceptTerms = AidedBase.AcceptTerms;
        //传入默认选中的状态
        private bool _isComboCheckedType = AidedBase.ComboIsCheckedType;


        #endregion

        public bool IsAcceptTerms
        {
            get
            {
                return _isAcceptTerms;
            }
            set
            {
                // Each set sends a select or deselect event before storing the value. That
                // includes the set SubmitBuyInformation makes after the terms dialog is confirmed.
                if (value == true)
                {
                    GAHelpers.GASelectPrivacy();
                }
                else
                {
                    GAHelpers.GADeselectPrivacy();
                }
                _isAcceptTerms = value;
                OnPropertyChanged("IsAcceptTerms");

            }
        }
        //选中是几个月还是一个月
        public bool IsComboCheckedType
        {
            get
            {
                return _isComboCheckedType;
            }
            set
            {

                _isComboCheckedType = value;
                OnPropertyChanged("IsComboCheckedType");

            }
        }
        //Toast页面
        private ToastType _currentModeType;
        /// <summary>
        /// Picks the toast state. InitProduct sets Loading while it runs and Refresh when no combos
        /// came back. A "WEB" status sets Networkerror, and None clears it.
        /// </summary>
        public ToastType CurrentModeType
        {
            get
            {
                return _currentModeType;
            }
            set
            {
                _currentModeType = value;
                OnPropertyChanged("CurrentModeType");
            }
        }
        //===============================================
        //错误信息阈
        //===============================================

        private string _phoneErrorMes = "";

        //手机号码错误信息
        public string PhoneErrorMes
        {
            get
            {
                return _phoneErrorMes;
            }
            set
            {
                _phoneErrorMes = value;
                OnPropertyChanged("PhoneErrorMes");
            }
        }

        //手机号码规则校验成功
        private bool _isPhoneTrue = true;
        /// <summary>
        /// Set by ISPhoneVerifyRules and by server replies, together with PhoneErrorMes.
        /// </summary>
        public bool IsPhoneTrue
        {
            get
            {
                return _isPhoneTrue;
            }
            set
            {
                _isPhoneTrue = value;

                OnPropertyChanged("IsPhoneTrue");
            }
        }
        private bool _isVerifyCodeSuccess = true;

        //验证码请求情况
        public bool IsVerifyCodeSuccess
        {
            get
            {
                return _isVerifyCodeSuccess;
            }
            set
            {
                _isVerifyCodeSuccess = value;
                OnPropertyChanged("IsVerifyCodeSuccess");
            }
        }



        //验证码按钮提示
        private bool _isVerifyCodeBtn = false;
        /// <summary>
        /// True while the 60-second countdown runs. It is cleared when the timer reaches zero or
        /// when the code request fails.
        /// </summary>
        public bool IsVerifyCodeBtn
        {
            get
            {
                return _isVerifyCodeBtn;
            }
            set
            {
                _isVerifyCodeBtn = value;
                OnPropertyChanged("IsVerifyCodeBtn");
            }
        }
        private int _isVerifyCodeTime = 0;
        /// <summary>
        /// Seconds left in the countdown. FetchPhoneVerifyCode sets it to 60, and the timer's
        /// callback lowers it on a pool thread.
        /// </summary>
        public int IsVerifyCodeTime
        {
            get
            {
                return _isVerifyCodeTime;
            }
            set
            {
                _isVerifyCodeTime = value;
                OnPropertyChanged("IsVerifyCodeTime");
            }
        }
        /// <summary>
        /// Created anew by each FetchPhoneVerifyCode call; DestroyResource stops the most recent
        /// one.
        /// </summary>
        private System.Timers.Timer _timer;
        /// <summary>
        /// Created by InitProduct and cancelled on close or after a successful Default order, so a
        /// pending load does not fill the lists.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        //手机验证码请求出现问题
        private string _verifyCodeErrorMes = "";
        public string VerifyCodeErrorMes
        {
            get
            {
                return _verifyCodeErrorMes;
            }
            set
            {
                _verifyCodeErrorMes = value;
                OnPropertyChanged("VerifyCodeErrorMes");
            }
        }

        //显示优惠码
        private bool _isRebateCode = AidedBase.OldDiscount == null || AidedBase.OldDiscount == "" ? false : true;
        public bool IsRebateCode
        {
            get
            {
                // Any payment type other than Default hides the discount field, whatever was set.
                // The stored flag starts true only when a previous discount code is kept in
                // AidedBase.OldDiscount.
                if (TSChinesePurchaseBaseHelper.PaymentType != PaymentType.Default)
                    return false;
                return _isRebateCode;
            }
            set
            {
                _isRebateCode = value;
                OnPropertyChanged("IsRebateCode");
            }
        }

        //提交按钮的响应
        private string _submitErrorMes = "";
        public string SubmitErrorMes
        {
            get
            {
                return _submitErrorMes;
            }
            set
            {
                _submitErrorMes = value;
                OnPropertyChanged("SubmitErrorMes");
            }
        }
        private bool _isSubmitError = false;
        public bool IsSubmitError
        {
            get
            {
                return _isSubmitError;
            }
            set
            {
                _isSubmitError = value;
                OnPropertyChanged("IsSubmitError");
            }
        }

        private bool _isDiscountCodeError = false;
        public bool IsDiscountCodeError
        {
            get
            {
                return _isDiscountCodeError;
            }
            set
            {
                _isDiscountCodeError = value;
                OnPropertyChanged("IsDiscountCodeError");
            }
        }

        //提交请求中IsSubmitIoc是loading
        //IsSubmitBtnIsEnabled是可以按下按钮
        private bool _isSubmitIoc = false;
        public bool IsSubmitIoc
        {
            get
            {
                return _isSubmitIoc;
            }
            set
            {
                _isSubmitIoc = value;
                OnPropertyChanged("IsSubmitIoc");
            }
        }

        //同意政策展示mask
        private bool _isWinMaskShow = false;
        /// <summary>
        /// Raised only while the terms dialog is open during SubmitBuyInformation.
        /// </summary>
        public bool IsWinMaskShow
        {
            get
            {
                return _isWinMaskShow;
            }
            set
            {
                _isWinMaskShow = value;
                OnPropertyChanged("IsWinMaskShow");
            }
        }

        //-=========================================

        //列表移动
        //-=========================================

        //当前列表移动情况
        private Thickness _currentMargin = new Thickness(60, 0, 0, 0);
        /// <summary>
        /// Only Left ever changes. It starts at 60; RightPageChoose subtracts and LeftPageChoose
        /// adds multiples of 248 per item, spread over eight steps.
        /// </summary>
        public Thickness CurrentMargin
        {
            get
            {
                return _currentMargin;
            }
            set
            {
                _currentMargin = value;
                OnPropertyChanged("CurrentMargin");
            }
        }

        //当前page浏览索引
        private int _currentListPage = 0;
        /// <summary>
        /// Zero-based index of the shown page, set to the one-based target page minus one after
        /// each slide ends.
        /// </summary>
        public int CurrentListPage
        {
            get
            {
                return _currentListPage;
            }
            set
            {
                _currentListPage = value;
                OnPropertyChanged("CurrentListPage");
            }
        }

        //判断是是否可以点击
        private bool _listPageBtnIsEnabled = true;
        /// <summary>
        /// False for the length of a page slide.
        /// </summary>
        public bool ListPageBtnIsEnabled
        {
            get
            {
                return _listPageBtnIsEnabled;
            }
            set
            {
                _listPageBtnIsEnabled = value;
                OnPropertyChanged("ListPageBtnIsEnabled");
            }
        }
        private bool _isLeftSwitch = false;
        /// <summary>
        /// Whether an earlier page exists. The page methods and arrow commands keep it in step with
        /// _currentPage.
        /// </summary>
        public bool IsLeftSwitch
        {
            get
            {
                return _isLeftSwitch;
            }
            set
            {
                _isLeftSwitch = value;
                OnPropertyChanged("IsLeftSwitch");
            }
        }
        private bool _isRightSwitch = false;
        /// <summary>
        /// Whether a later page exists. InitProduct sets it when there is more than one page, and
        /// reaching the last page clears it.
        /// </summary>
        public bool IsRightSwitch
        {
            get
            {
                return _isRightSwitch;
            }
            set
            {
                _isRightSwitch = value;
                OnPropertyChanged("IsRightSwitch");
            }
        }




        //===================================================
        //存放数据产品列表
        //===================================================

        //复制按钮去掉禁用效果
        private bool _isEnabledVerifyCode = true;
        /// <summary>
        /// False while a code request is running; it is set back to true on every reply, success or
        /// failure.
        /// </summary>
        public bool IsEnabledVerifyCode
        {
            get
            {
                return _isEnabledVerifyCode;
            }
            set
            {
                _isEnabledVerifyCode = value;
                OnPropertyChanged("IsEnabledVerifyCode");

            }
        }

        //复制按钮去掉禁用效果
        private bool _isEnabledSubmitBtn;
        /// <summary>
        /// Starts false and becomes true only once InitProduct has loaded at least one combo.
        /// </summary>
        public bool IsEnabledSubmitBtn
        {
            get
            {
                return _isEnabledSubmitBtn;
            }
            set
            {
                _isEnabledSubmitBtn = value;
                OnPropertyChanged("IsEnabledSubmitBtn");

            }
        }
        private bool _isSubmitBtnIsEnabled = true;
        /// <summary>
        /// Also acts as a re-entry guard: SubmitBuyInformation does nothing while this is false.
        /// ResetSubmitBtn, a failed validation or a declined terms dialog sets it back to true.
        /// </summary>
        public bool IsSubmitBtnIsEnabled
        {
            get
            {
                return _isSubmitBtnIsEnabled;
            }
            set
            {
                _isSubmitBtnIsEnabled = value;
                OnPropertyChanged("IsSubmitBtnIsEnabled");
            }
        }

        //存放分页页数大小
        private ThreadSafeCollection<int> _productPageNum = new ThreadSafeCollection<int>();
        /// <summary>
        /// Holds the page numbers 1 through _maxPage, one entry per page.
        /// </summary>
        public ThreadSafeCollection<int> ProductPageNum
        {
            get
            {
                return _productPageNum;
            }
            set
            {
                _productPageNum = value;
                OnPropertyChanged("ProductPageNum");
            }
        }
        //存放数据产品列表
        private ThreadSafeCollection<Combo> _getProductCombos = new ThreadSafeCollection<Combo>();
        /// <summary>
        /// The first combo whose IsChecked is true is the one submitted. InitProduct pre-checks
        /// each combo whose Recommend equals 1.
        /// </summary>
        public ThreadSafeCollection<Combo> GetProductCombos
        {
            get
            {
                return _getProductCombos;
            }
            set
            {
                _getProductCombos = value;
                OnPropertyChanged("GetProductCombos");
            }
        }
        //存放数据产品列表个数
        private int _productListLenght;

        //第一次请求数据
        private bool _isProductCombosDefault = true;
        /// <summary>
        /// Stays true until the first load that returns combos.
        /// </summary>
        public bool IsProductCombosDefault
        {
            get
            {
                return _isProductCombosDefault;
            }
            set
            {
                _isProductCombosDefault = value;
                OnPropertyChanged("IsProductCombosDefault");
            }
        }




        //===================================================
        //手机号和优惠码验证
        //===================================================

        //专门提交数据的手机号
        private string _userPhoneStr = AidedBase.OldPhone;
        /// <summary>
        /// Starts from the phone stored by the last submit and is trimmed on each set. An 86 or +86
        /// prefix stays here and is removed only for requests.
        /// </summary>
        public string UserPhoneStr
        {
            get
            {
                return _userPhoneStr;
            }
            set
            {
                _userPhoneStr = value.Trim();
                OnPropertyChanged("UserPhoneStr");
            }
        }

        //专门提交数据验证码存储
        private string _phoneVerifyCode;
        /// <summary>
        /// Trimmed on set; IsVerifyCodeRules later requires exactly six digits.
        /// </summary>
        public string PhoneVerifyCode
        {
            get
            {
                return _phoneVerifyCode;
            }
            set
            {
                _phoneVerifyCode = value.Trim();
                OnPropertyChanged("PhoneVerifyCode");
            }
        }

        //优惠码初始化
        private string _discountCode = AidedBase.OldDiscount == null ? "" : AidedBase.OldDiscount;
        /// <summary>
        /// Starts from the last submitted code, or empty when none was stored.
        /// </summary>
        public string DiscountCode
        {
            get
            {
                return _discountCode;
            }
            set
            {
                _discountCode = value.Trim();
                OnPropertyChanged("DiscountCode");
            }
        }

        /// <summary>
        /// Sets the Loading toast and starts the combo load as soon as the view model is built.
        /// </summary>
        public PriceAndOrderCreationViewModel()
        {
            IsProductCombosDefault = true;
            InitProduct();
        }

        #region PriceAndOrderCreation.xaml 页面相关功能


        //3==========================================================================
        //关闭逻辑
        //3==========================================================================
        public RelayCommand<Window> WinClose
        {
            get
            {

                // Cancels any pending product load and stops the countdown timer, then closes the
                // window passed as the command parameter.
                return new RelayCommand<Window>(p =>
                {
                    AidedBase.LogProt?.Info("PriceAndOrderCreation Close");
                    _cancellationTokenSource?.Cancel();
                    DestroyResource();
                    GAHelpers.GACloseBuyDialog("CloseGoodsPage");
                    p.Close();
                });
            }
        }





        //优惠码按钮点击
        public RelayCommand ShowRebateCode
        {
            get
            {

                // Shows the discount field, though IsRebateCode still reads false under a
                // non-Default payment type.
                return new RelayCommand(() =>
                {
                    AidedBase.LogProt?.Info("PriceAndOrderCreation ShowRebateCodec");
                    GAHelpers.GADiscountCodeClicks();
                    IsRebateCode = true;
                });
            }
        }

        //===================================================
        //移动列表相关
        //===================================================

        //列表左按钮
        public RelayCommand OrderPageChooseLeft
        {
            get
            {

                return new RelayCommand(() =>
                {
                    AidedBase.LogProt?.Info("PriceAndOrderCreation OrderPageChooseLeft");
                    GAHelpers.GAScrollLeftClicks();
                    // Already on the first page: only the arrow flags are reset and no slide runs.
                    if (_currentPage == 1)
                    {
                        IsLeftSwitch = false;
                        IsRightSwitch = true;
                        return;
                    }
                    int p = _currentPage - 1;
                    // Cleared around the call so OrderPageChoose ignores any page command raised
                    // while the slide starts.
                    _isSelectedPage = false;
                    LeftPageChoose(p);
                    _isSelectedPage = true;
                });

            }
        }
        //列表右按钮
        public RelayCommand OrderPageChooseRight
        {
            get
            {

                return new RelayCommand(() =>
                {
                    AidedBase.LogProt?.Info("PriceAndOrderCreation OrderPageChooseRight");
                    GAHelpers.GAScrollRightClicks();
                    // Already on the last page: only the arrow flags are reset and no slide runs.
                    if (_currentPage == _maxPage)
                    {
                        IsLeftSwitch = true;
                        IsRightSwitch = false;
                        return;
                    }
                    int p = _currentPage + 1;
                    // Cleared around the call for the same reason as in the left command.
                    _isSelectedPage = false;
                    RightPageChoose(p);
                    _isSelectedPage = true;
                });

            }
        }
        //分页栏目按钮
        public RelayCommand<int> OrderPageChoose
        {
            get
            {
                return new RelayCommand<int>(q =>
                {
                    AidedBase.LogProt?.Info("PriceAndOrderCreation OrderPageChoose");
                    // Page numbers are one-based, so zero or less is ignored, as is a request made
                    // during an arrow click. The first accepted request after InitProduct skips
                    // the dots event. A request for the current page matches neither branch and
                    // does nothing.
                    if (q > 0 && _isSelectedPage)
                    {
                        //只在第一个页面生成过程中
                        if (_isFristPage == false)
                        {
                            GAHelpers.GAScrollDotsClicks();
                        }
                        _isFristPage = false;
                        //如果当前的小于当前的点击按钮
                        if (q > _currentPage && q <= _maxPage)
                        {
                            RightPageChoose(q);
                        }
                        if (q < _currentPage)
                        {
                            LeftPageChoose(q);
                        }
                    }
                });
            }
        }


        //===================================================
        //网络请求相关
        //===================================================


        //重新载入数据
        public RelayCommand RefreshProductMes
        {
            get
            {

                return new RelayCommand(() =>
                {
                    AidedBase.LogProt?.Info("PriceAndOrderCreation RefreshProductData");
                    // Reruns InitProduct, which adds to ProductPageNum and GetProductCombos and
                    // does not clear them first.
                    InitProduct();
                });
            }
        }

        //点击请求BUG
        public RelayCommand NetworkerrorProductGoToBug
        {
            get
            {

                return new RelayCommand(() =>
                {
                    GAHelpers.GAWebSiteUrlClicksFromToast();
                    AidedBase.LogProt?.Info("PriceAndOrderCreation Networkerror GoToWebBug");
                    TSChinesePurchaseInitHelper.JumpWebBuy();
                });
            }
        }

        //===================================================
        //验证码逻辑
        //===================================================


        //取消textbox的焦点事件
        public RelayCommand<TextBox> MouseLeftBut
        {
            get
            {
                return new RelayCommand<TextBox>(p =>
                {
                    // Clearing keyboard focus first makes the focused box lose focus, which can
                    // fire its lost-focus validation, before the given TextBox takes focus.
                    Keyboard.ClearFocus();
                    p.Focus();

                });
            }
        }





        //输入失去手机焦点触发
        public RelayCommand PhoneBoxLostFocus
        {
            get
            {

                return new RelayCommand(() =>
                {
                    // Uses isnull true, so an empty phone gets the empty-field message rather than
                    // the format message.
                    ISPhoneVerifyRules(UserPhoneStr);
                });
            }
        }

        //输入失去验证码焦点触发
        public RelayCommand VerifyCodeBoxLostFocus
        {
            get
            {

                return new RelayCommand(() =>
                {
                    IsVerifyCodeRules(PhoneVerifyCode);
                });
            }
        }

        public RelayCommand DiscountCodeBoxGotFocus
        {
            get
            {

                return new RelayCommand(() =>
                {
                    IsSubmitError = false;
                });
            }
        }

        public RelayCommand DiscountCodeBoxLostFocus
        {
            get
            {

                return new RelayCommand(() =>
                {
                    // An empty code passes; only a non-empty code with characters outside the
                    // pattern raises the error.
                    IsDiscountCodeRules(DiscountCode);
                });
            }
        }


        //获取手机验证码
        public RelayCommand FetchVerifyCode
        {
            get
            {

                return new RelayCommand(() =>
                {
                    AidedBase.LogProt?.Info("PriceAndOrderCreation FetchVerifyCode");
                    // Set before the request, so SubmitVerifyCodeRules accepts a later submit even
                    // if this request is refused by the phone check or the server.
                    AidedBase.IsClickVerifyCode = true;
                    FetchPhoneVerifyCode();
                });
            }
        }

        //提交按钮点击
        public RelayCommand<Window> SubmitBuy
        {
            get
            {

                return new RelayCommand<Window>(p =>
                {
                    AidedBase.LogProt?.Info("PriceAndOrderCreation SubmitBuy");
                    // Passes the payment type held by TSChinesePurchaseBaseHelper;
                    // SubmitBuyInformation may still fall back to Default.
                    SubmitBuyInformation(p, TSChinesePurchaseBaseHelper.PaymentType);
                });
            }
        }

        #endregion

        #region 函数区域

        //================================
        //初始函数
        //================================


        //初始化产品包
        public void InitProduct()
        {
            try
            {
                _isFristPage = true;
                // Both flags are reset so the first page request after this load counts as the
                // initial selection.
                _isSelectedPage = true;
                //决定数据进来的方式
                DateTime firsetDateTime = DateTime.Now;
                CurrentModeType = ToastType.Loading;
                // A new source on each call; WinClose and a successful Default order cancel the
                // latest one.
                _cancellationTokenSource = new CancellationTokenSource();
                // The source is passed twice. As state, the body can check
                // IsCancellationRequested; as the token, a cancel before the task starts keeps it
                // from running at all.
                Task.Factory.StartNew(delegate (object cancelTokenSource)
                {
                    //获取列表数据成功
                    List<Combo> productCombos = ProductComboServer.GetInstance()._getCombos;
                    // Cancellation is checked only when combos exist; an empty result always ends
                    // in the Refresh toast.
                    if (productCombos.Count > 0)
                    {
                        // Checked after the combos are read, so a window closed in the meantime
                        // leaves the lists and toast untouched.
                        if (cancelTokenSource != null && ((CancellationTokenSource)cancelTokenSource).IsCancellationRequested)
                        {
                            return;

                        }
                        //gagetTime
                        GAHelpers.GAGoodsDataLoadTime(firsetDateTime);
                        try
                        {
                            foreach (Combo combo in productCombos)
                            {
                                // More than one combo can end up checked; the submit takes the
                                // first checked one in list order.
                                if (combo.Recommend == 1)
                                {
                                    combo.IsChecked = true;
                                }
                            }
                            //计算总共有几页
                            _maxPage = productCombos.Count % 3 > 0 ? productCombos.Count / 3 + 1 : productCombos.Count / 3;

                            //如果大于1页显示右按钮
                            IsRightSwitch = _maxPage > 1 ? true : false;

                            //1为起始，_maxPage为最大页
                            for (int i = 1; i <= _maxPage; i++)
                            {
                                // Pages come from ceiling division by three. With 7 combos, 7 % 3
                                // = 1 > 0 gives 7 / 3 + 1 = 3 pages, so this loop adds 1, 2 and 3.
                                // More than one page turns on the right arrow.
                                ProductPageNum.Add(i);
                            }

                        }
                        catch (Exception e)
                        {
                            AidedBase.LogProt?.Error("InitProduct pagedata：", e);
                        }
                        // Runs even if the paging block threw, so the combos still appear.
                        IsProductCombosDefault = false;
                        GetProductCombos.AddRange(productCombos);
                        // _productListLenght feeds the slide distance in both page methods.
                        _productListLenght = GetProductCombos.Count;
                        CurrentModeType = ToastType.None;
                        IsEnabledSubmitBtn = true;
                    }
                    else
                    {
                        // No combos came back: the Refresh toast shows and the submit button stays
                        // disabled.
                        CurrentModeType = ToastType.Refresh;

                    }
                }, _cancellationTokenSource, _cancellationTokenSource.Token);

            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("InitProduct：", e);
            }
        }



        //左移动页码到某一页
        public void LeftPageChoose(int p)
        {
            try
            {
                ListPageBtnIsEnabled = false;
                int minimumPage = 1;
                // diff is the number of items on the last page: 7 combos over 3 pages gives 7 - 2
                // * 3 = 1.
                int diff = _productListLenght - (_maxPage - minimumPage) * 3;
                // From the last page, the list sits diff items past the previous page rather than
                // three, so that gap is added. With 7 combos, page 3 to 2 moves 1 + |(2 - 3 + 1) *
                // 3| = 1 item, and 3 to 1 moves 1 + 3 = 4. From any other page it moves three
                // items per page, so 2 to 1 moves 3.
                int marginNumberAll = _maxPage == _currentPage ? Math.Abs(diff) + Math.Abs((p - _currentPage + 1) * 3) : Math.Abs((p - _currentPage) * 3);
                // Each item is worth 248 in the offset, so 4 items give 992.
                int margin = Math.Abs(marginNumberAll * _marginNumber);
                Task.Factory.StartNew(() =>
                {

                    // The move is split into eight equal steps 30 ms apart, about 240 ms in all;
                    // with 992, each step adds 124 to Left.
                    double perDis = (margin) / 8.0;
                    for (int i = 0; i < 8; i++)
                    {
                        Thread.Sleep(30);

                        // The loop runs on a pool thread, so each step sets CurrentMargin on the
                        // UI thread, reading the current Left and adding to it.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            CurrentMargin = new Thickness
                            {
                                Left = CurrentMargin.Left + perDis,
                                Right = 0,
                                Top = 0,
                                Bottom = 0
                            };
                        }));
                    }
                    // Page state is updated only after the animation ends. ListPageBtnIsEnabled
                    // stays false until then, so the view can block a second click that would work
                    // from a stale _currentPage.
                    // A page to the left always has a page after it.
                    IsRightSwitch = true;
                    CurrentListPage = p - 1;
                    _currentPage = p;
                    if (p == 1)
                    {
                        IsLeftSwitch = false;
                        IsRightSwitch = true;
                    }
                    ListPageBtnIsEnabled = true;
                });
            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("LeftPageChoose：", e);
            }
        }

        public void RightPageChoose(int p)
        {
            try
            {

                ListPageBtnIsEnabled = false;
                // When page p is the last and only partly filled (p * 3 is above the count), the
                // list moves just far enough to show the final three items. With 7 combos, page 1
                // to 3 moves 7 - 2 * 3 + (3 - 1 - 1) * 3 = 4 items, so items 5 to 7 show.
                // Otherwise it moves three per page: 1 to 2 moves 3.
                int marginNumberAll = p * 3 - _productListLenght > 0 ? _productListLenght - (p - 1) * 3 + (p - _currentPage - 1) * 3 : (p - _currentPage) * 3;
                // At 248 per item, 4 items give 992, and each of the eight steps below subtracts
                // 124.
                int margin = marginNumberAll * _marginNumber;
                Task.Factory.StartNew(() =>
                {

                    double perDis = (margin) / 8.0;
                    for (int i = 0; i < 8; i++)
                    {

                        Thread.Sleep(30);

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            CurrentMargin = new Thickness
                            {
                                Left = CurrentMargin.Left - perDis,
                                Right = 0,
                                Top = 0,
                                Bottom = 0
                            };

                        }));

                    }

                    // Any page reached by moving right has one before it.
                    IsLeftSwitch = true;
                    CurrentListPage = p - 1;

                    _currentPage = p;
                    if (p == _maxPage)
                    {
                        IsRightSwitch = false;
                    }
                    ListPageBtnIsEnabled = true;
                });
            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("LeftPageChoose：", e);
            }
        }



        //手机号规则
        public bool ISPhoneVerifyRules(string phone, bool isnull = true)
        {
            // Accepts eleven digits that start with 1 and have a second digit from 1 to 9. The
            // check runs after RemovePhone86 strips a leading 86 or any +86.
            Regex mobileParttern = new Regex("^[1]([1-9])[0-9]{9}$");
            // With isnull true, empty input gets its own message. With false, an empty string
            // falls through to the format check and fails there.
            if (isnull && string.IsNullOrEmpty(phone))
            {

                PhoneErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921067").ToString();
                IsPhoneTrue = false;
                return false;
            }
            if (mobileParttern.IsMatch(RemovePhone86(phone)))
            {
                IsPhoneTrue = true;
                return true;
            }
            PhoneErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921013").ToString();
            IsPhoneTrue = false;
            return false;

        }
        //优惠码规则
        public bool IsDiscountCodeRules(string code)
        {
            // Allows up to 15 letters, digits or hyphens, and empty passes too. A failure sets
            // SubmitErrorMes and both error flags; a pass clears both flags.
            Regex codePattern = new Regex("^[0-9a-zA-Z-]{0,15}$");
            if (string.IsNullOrEmpty(code) || codePattern.IsMatch(code))
            {
                IsSubmitError = false;
                IsDiscountCodeError = false;
                return true;
            }

            SubmitErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921065").ToString();
            IsSubmitError = true;
            IsDiscountCodeError = true;
            return false;

        }

        //验证码规则，规则是验证码有6位0-9数字
        public bool IsVerifyCodeRules(string verifycode, bool isnull = true)
        {
            // Exactly six digits, nothing before or after.
            Regex codePattern = new Regex("^\\d{6}$");
            if (isnull && string.IsNullOrEmpty(verifycode))
            {
                VerifyCodeErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921066").ToString();
                IsVerifyCodeSuccess = false;
                return false;
            }
            if (codePattern.IsMatch(verifycode))
            {
                IsVerifyCodeSuccess = true;
                return true;
            }
            AidedBase.LogProt?.Info("ISPhoneVerifyRules is not verifycode is :" + verifycode);
            VerifyCodeErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921011").ToString();
            IsVerifyCodeSuccess = false;
            return false;
        }



        //验证码60秒循环等待
        public void FetchPhoneVerifyCode()
        {
            try
            {

                //如果是网络错误情况下
                if (CurrentModeType == ToastType.Networkerror)
                {
                    CurrentModeType = ToastType.None;
                }
                // Clears an earlier code error before the phone is checked.
                IsVerifyCodeSuccess = true;
                GAHelpers.GAVerificationCodeClickCount();
                //手机填入规则验证
                if (ISPhoneVerifyRules(UserPhoneStr) == false)
                {
                    // A bad phone format stops here, before the timer starts or any request is
                    // sent.
                    AidedBase.LogProt?.Error("Phone number error " + UserPhoneStr, new Exception());
                    GAHelpers.GAReasonOfGetVerifCodeFailed("error_PhoneAbnormal");
                    GAHelpers.GAGetVerificationCodeFailed();
                    IsPhoneTrue = false;
                    return;
                }

                //与剩余不同
                IsEnabledVerifyCode = false;
                // The request button is disabled and the countdown shown before the request runs.
                IsVerifyCodeBtn = true;

                //启动计时器
                _timer = new System.Timers.Timer();
                // A new timer on each call, firing every second. Its handler runs on a pool
                // thread, counts 60 down to 0, and at zero clears IsVerifyCodeBtn and stops
                // itself.
                _timer.AutoReset = true;
                _timer.Interval = 1000;

                IsVerifyCodeTime = 60;
                _timer.Elapsed += (p, q) =>
                {
                    if (IsVerifyCodeTime >= 1)
                    {
                        IsVerifyCodeTime--;
                    }
                    // Zero ends the countdown. A successful reply leaves the timer running, so the
                    // countdown continues until this point.
                    if (IsVerifyCodeTime == 0)
                    {
                        IsVerifyCodeBtn = false;
                        _timer.Enabled = false;
                        _timer?.Stop();
                    }

                };
                _timer.Enabled = true;
                _timer.Start();

                //使用线程发送请求
                Task.Run(() =>
                {

                    //发送验证码成功的情况下
                    if (PhoneVerifyCodeServer.GetInstance(RemovePhone86(UserPhoneStr))._getVerifyCodeSuccess)
                    {
                        // The request result is read on the pool thread; each branch then updates
                        // state on the UI thread.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            GAHelpers.GAGetVerificationCodeSuc();
                            //请求成功提示框显示
                            IsVerifyCodeSuccess = true;
                            IsEnabledVerifyCode = true;
                        }));
                    }
                    else
                    {
                        //出现错误的情况
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            GAHelpers.GAGetVerificationCodeFailed();
                            //手机界面缺少焦点停止
                            DestroyResource();
                            // DestroyResource has just stopped the countdown. Status "401" is
                            // reported under the phone field and "WEB" as the network toast. Both
                            // return before the shared tail, so IsVerifyCodeSuccess is left
                            // unchanged.
                            if (PhoneVerifyCodeServer._serverStatusCode == "401")
                            {
                                PhoneErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921076").ToString();
                                IsPhoneTrue = false;
                                IsEnabledVerifyCode = true;
                                IsVerifyCodeBtn = false;
                                return;
                            }
                            else if (PhoneVerifyCodeServer._serverStatusCode == "WEB")
                            {
                                CurrentModeType = ToastType.Networkerror;
                                GAHelpers.GAHttpSecurityToastTimes();
                                IsPhoneTrue = false;
                                IsEnabledVerifyCode = true;
                                IsVerifyCodeBtn = false;
                                return;
                            }
                            else if (PhoneVerifyCodeServer._serverStatusCode == "500")
                            {
                                VerifyCodeErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921068").ToString();
                            }
                            else if (PhoneVerifyCodeServer._serverStatusCode == "100009")
                            {
                                VerifyCodeErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921072").ToString();
                            }
                            else if (PhoneVerifyCodeServer._serverStatusCode == "100010")
                            {
                                VerifyCodeErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921073").ToString();
                            }
                            else if (PhoneVerifyCodeServer._serverStatusCode == "100011")
                            {
                                VerifyCodeErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921074").ToString();
                            }
                            else
                            {
                                // Any status not listed shows PhoneVerifyCodeServer._massage as
                                // returned.
                                VerifyCodeErrorMes = PhoneVerifyCodeServer._massage;
                            }
                            // Shared tail for the branches that do not return: the code error
                            // shows, the request button is re-enabled and the countdown is hidden.
                            IsVerifyCodeSuccess = false;
                            IsEnabledVerifyCode = true;
                            IsVerifyCodeBtn = false;
                        }));
                    }
                });
            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("FetchPhoneVerifyCode:", e);
            }
        }







        //提交购买失败处理，对于提交购买失败的原因进行处理
        public void SubmitBuyFailed(string serverStatusCode)
        {
            // Runs through Dispatcher.Invoke, so pool threads and payment callbacks can call it.
            // The caller waits until it finishes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                GAHelpers.GAPaySubmitFailed();
                // "WEB" raises the network toast, "1002" and "1001" go to the code and phone
                // fields, and the other listed codes set SubmitErrorMes from resources.
                if (serverStatusCode == "WEB")
                {
                    CurrentModeType = ToastType.Networkerror;

                    GAHelpers.GAHttpSecurityToastTimes();
                    IsSubmitError = true;
                }
                else if (serverStatusCode == "1002")
                {
                    VerifyCodeErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921078").ToString();
                    IsVerifyCodeSuccess = false;
                }
                else if (serverStatusCode == "1001")
                {
                    PhoneErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921067").ToString();
                    IsPhoneTrue = false;
                }
                else if (serverStatusCode == "1000")
                {
                    SubmitErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921077").ToString();
                    IsSubmitError = true;
                }

                else if (serverStatusCode == "1005")
                {
                    SubmitErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921079").ToString();
                    IsSubmitError = true;
                }
                else if (serverStatusCode == "1006")
                {
                    SubmitErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921080").ToString();
                    IsSubmitError = true;
                }
                else if (serverStatusCode == "1007")
                {
                    SubmitErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921081").ToString();
                    IsSubmitError = true;
                }
                else if (serverStatusCode == "1008")
                {
                    SubmitErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921082").ToString();
                    IsSubmitError = true;
                }
                else
                {
                    // Any status not listed shows BuyProductcComboServer._massage, whichever
                    // payment path failed.
                    SubmitErrorMes = BuyProductcComboServer._massage;
                    IsSubmitError = true;
                }
                // Every outcome re-enables the submit button and hides the loading indicator.
                ResetSubmitBtn();
            }));
        }

        

        /// <summary>
        /// Checks the input and confirms the terms if needed. It then submits the checked combo on
        /// a pool thread through the chosen payment path. The whole method does nothing while
        /// IsSubmitBtnIsEnabled is false.
        /// </summary>
        public void SubmitBuyInformation(Window window, PaymentType paymentType = PaymentType.Default)
        {
            try
            {
                if (IsSubmitBtnIsEnabled == true)
                {
                    // The Payment_360 path needs SDK360_PayServer's environment; without it the
                    // order goes through Default.
                    if(paymentType == PaymentType.Payment_360 && SDK360_PayServer.IsEnvInitialized == false)
                    {
                        paymentType = PaymentType.Default;
                    }
                    // A network toast left from an earlier attempt is cleared before the new
                    // checks.
                    if (CurrentModeType == ToastType.Networkerror)
                    {
                        CurrentModeType = ToastType.None;
                    }

                    //点击以后按钮效果提示
                    IsSubmitBtnIsEnabled = false;
                    // The button was disabled just above, so a second click is ignored until a
                    // reset.
                    IsSubmitError = false;
                    bool istruePhone = true;
                    if (ISPhoneVerifyRules(UserPhoneStr) == false)
                    {
                        GAHelpers.GAPaySubmitFailedReason("error_Phone");
                        istruePhone = false;
                    }

                    // Phone and code are checked before the combined test, so every invalid field
                    // gets its message and not only the first.
                    bool istrueVerifyCode = SubmitVerifyCodeRules();

                    //如果券码检测不合格的情况
                    if (IsDiscountCodeRules(DiscountCode) == false || istrueVerifyCode == false || istruePhone == false)
                    {
                        // Any invalid field re-enables the button and sends no request.
                        GAHelpers.GAPaySubmitFailed();
                        IsSubmitBtnIsEnabled = true;
                        return;
                    }
                    if (IsAcceptTerms == false)
                    {
                        // The mask stays up while ShowMassageDialog runs. Declining returns with
                        // the button re-enabled; accepting sets IsAcceptTerms.
                        IsWinMaskShow = true;

                        if (TSChinesePurchaseBaseHelper.ShowMassageDialog(window, "UserDealPrivacyPolicy") == false)
                        {
                            IsWinMaskShow = false;
                            IsSubmitBtnIsEnabled = true;
                            return;
                        }
                        else
                        {
                            IsWinMaskShow = false;
                            IsAcceptTerms = true;
                        }
                    }

                    // Start time for the submit-duration event that the Default path sends on
                    // success.
                    DateTime firstDateTime = DateTime.Now;

                    //获取删选的套餐
                    Combo combo = GetProductCombos.FirstOrDefault(e => e.IsChecked);
                    // If no combo is checked, combo is null, and ProdouctComboHttpData logs the
                    // resulting exception.
                    ProdouctComboHttpData(combo);

                    //提交购买gaButtionClick
                    GAHelpers.GAPayButtonClicks(AidedBase.HttpComboGA);

                    // Only the request gets the number without its prefix; OldPhone keeps the text
                    // as entered.
                    string phoneData = RemovePhone86(UserPhoneStr);
                    // Stored before the request, so a new view model starts from these values even
                    // if this order fails.
                    AidedBase.OldDiscount = DiscountCode;
                    AidedBase.OldPhone = UserPhoneStr;


                    IsSubmitIoc = true;
                    //==================================================
                    // 多线程安全提交数据处理
                    // 存储Error在界面
                    //===================================================
                    IntPtr Handle = new WindowInteropHelper(window).Handle;
                    // The window handle is read just above, on the UI thread, because
                    // WindowInteropHelper works with the window there. The payment work then runs
                    // on a pool thread.
                    Task.Run(() =>
                    {
                        try
                        {
                            switch (paymentType)
                            {
                                //===========================================================
                                //联通样式的支付方案
                                case PaymentType.Default:
                                    {
                                        // A blocking request. On success the load is cancelled,
                                        // the timer stopped and this window closed before the
                                        // payment dialog opens with the cart and the combo's
                                        // payment methods.
                                        if (BuyProductcComboServer.GetInstance(combo, phoneData, PhoneVerifyCode, DiscountCode, true)._isBuyComboSuccess)
                                        {
                                            //点击按钮显示二微码，关闭按钮
                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                GAHelpers.GAPaySubmitSuc();
                                                GAHelpers.GAPaySubmitTime(firstDateTime);
                                                _cancellationTokenSource?.Cancel();
                                                DestroyResource();
                                                window.Close();
                                                TSChinesePurchaseBaseHelper.ShowProductComboPayDialog(BuyProductcComboServer._shoppingCart, combo.PaymentMethods);
                                            }));
                                        }
                                        else
                                        {
                                            SubmitBuyFailed(BuyProductcComboServer._serverStatusCode);
                                        }
                                        // Runs after both outcomes; on failure SubmitBuyFailed has
                                        // already reset the button as well.
                                        ResetSubmitBtn();
                                        break;
                                    }
                                case PaymentType.Payment_360:
                                    {
                                        try
                                        {
                                            SDK360_PayServer.Initialize();
                                            SDK360_PayServer.Instance.InitData(combo.Cart, combo.SiteId, phoneData, PhoneVerifyCode, combo.Id, DiscountCode);
                                            // Removing the handler before adding it keeps a single
                                            // subscription on the same Instance, even when submit
                                            // runs several times.
                                            SDK360_PayServer.Instance.ProductInfoReceived -= Instance_ProductInfoReceived;
                                            SDK360_PayServer.Instance.ProductInfoReceived += Instance_ProductInfoReceived;

                                            //开启会话
                                            if (SDK360_PayServer.Instance.ProcessSyncPayment())
                                            {

                                                //为前端页面提供必要信息
                                                string amount = (SDK360_PayServer.Instance.ProductInfo.Data.Body.Amount / 100.0).ToString("F2");
                                                // The Amount above arrives in hundredths and is
                                                // shown with two decimals, so 1990 becomes "19.90".
                                                string goodsName = SDK360_PayServer.Instance.ProductInfo.Data.GoodsName;

                                                string token = SDK360_PayServer.Instance.ProductInfo.Data.Token;

                                                //把二维码转为base64
                                                string qrcode = SDK360_PayServer.Instance.GetBase64QRCode(SDK360_PayServer.Instance.OrderInfo.wszQrCode);

                                                // BeginInvoke queues the dialog without waiting, so
                                                // this thread goes straight on to
                                                // WaitAsyncPaymentResult and waits there.
                                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    TSChinesePurchaseBaseHelper.ShowProductComboPayDialog(amount, goodsName, qrcode, token);
                                                }));
                                            

                                                //阻塞等待
                                                SDK360_PayServer.Instance.WaitAsyncPaymentResult();

                                            }

                                        }
                                        catch (Exception e)
                                        {
                                            // Any exception here reports status 1000, and finally
                                            // resets the button whatever happened.
                                            SubmitBuyFailed("1000");
                                            AidedBase.LogProt?.Error("use 360 pay failed:", e);

                                        }
                                        finally
                                        {
                                            ResetSubmitBtn();
                                        }
                                        break;
                                    }

                                case PaymentType.Payment_Evritra:
                                    {
                                        try
                                        {
                                            Evritra_PayServer instance = Evritra_PayServer.GetInstance();
                                            // Init takes the window handle read on the UI thread.
                                            // A false result reports 1000 and ends the task.
                                            if (instance.Init(Handle, combo.Id, AidedBase.ProductMinPid) == false)
                                            {
                                                SubmitBuyFailed("1000");
                                                return;
                                            }
                                            //启动乐划SDK的异步支付
                                            instance.StartPayAsync(phoneData, PhoneVerifyCode, (r, order) =>
                                            {

                                                // The callback maps each result. Network and unknown
                                                // errors become 1000, and a code error becomes 1002
                                                // so it shows under the code field. Success opens
                                                // the order dialog, and cancel only resets the
                                                // button.
                                                switch (r)
                                                {
                                                    case LYPayError.ERROR_NETWORK:
                                                        SubmitBuyFailed("1000");
                                                        break;
                                                    case LYPayError.ERROR_SMSCODE:
                                                        SubmitBuyFailed("1002");
                                                        break;
                                                    case LYPayError.ERROR_SUCCEED:
                                                        GAHelpers.GAPaymentSuccessful(); 
                                                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                        {
                                                            TSChinesePurchaseBaseHelper.ClosePurchaseDialog();
                                                            // The order gets the phone text as entered, prefix
                                                            // included.
                                                            order.Phone = UserPhoneStr;
                                                            TSChinesePurchaseBaseHelper.ShowPayOrderInformationDialog(order);
                                                        }));
                                                        ResetSubmitBtn();
                                                       
                                                        break;
                                                    case LYPayError.ERROR_CANCEL:

                                                        ResetSubmitBtn();
                                                        break;
                                                    default:
                                                        SubmitBuyFailed("1000");
                                                        break;
                                                }
                                            });
                                        }
                                        catch (Exception e)
                                        {
                                            SubmitBuyFailed("1000");
                                            AidedBase.LogProt?.Error("use evritra pay failed:", e);

                                        }

                                        
                                        break;
                                    }
                            }
                        }
                        catch (Exception e)
                        {
                            // Catches failures outside the per-path handlers, such as in the
                            // Default request, and reports them as 1000.
                            SubmitBuyFailed("1000");
                            AidedBase.LogProt?.Error("SubmitBuyInformation:", e);

                        }
                    });

                }
            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("SubmitBuyInformation:", e);

            }

        }

        /// <summary>
        /// Re-enables submit and hides the loading indicator. It is called from pool threads as
        /// well as the UI thread.
        /// </summary>
        private void ResetSubmitBtn()
        {
            IsSubmitBtnIsEnabled = true;
            IsSubmitIoc = false;
        }
        private void Instance_ProductInfoReceived(object sender, OrderResponse e)
        {
            // A non-200 status is passed as text to SubmitBuyFailed; 200 does nothing here.
            if (e.Status != 200)
                SubmitBuyFailed(e.Status.ToString());
        }

        private void ProdouctComboHttpData(Combo combo)
        {
            try
            {
                // Finds the one-based position of the combo by Id; if no Id matches, it ends at
                // the count plus one.
                int sequenceNumber = 1;
                foreach (Combo productCombo in GetProductCombos)
                {
                    if (productCombo.Id == combo.Id)
                    {
                        break;
                    }
                    sequenceNumber++;
                }
                // Joins position, Recommend, IsSupportRenewal and a discount flag with
                // underscores. The third combo with Recommend 1 and a discount code gives "3_1_",
                // then IsSupportRenewal, then "_1".
                AidedBase.HttpComboGA = $"{sequenceNumber}_{combo.Recommend}_{combo.IsSupportRenewal}_" + (string.IsNullOrEmpty(DiscountCode) ? "0" : "1");
            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("SubmitBuyInformation:", e);
            }
        }



        internal bool SubmitVerifyCodeRules()
        {

            // Fails with its own message when the code is not six digits, or when no code was ever
            // requested because AidedBase.IsClickVerifyCode is unset.
            if (IsVerifyCodeRules(PhoneVerifyCode) == false)
            {
                GAHelpers.GAPaySubmitFailedReason("error_VerifCode");
                return false;
            }
            if (!AidedBase.IsClickVerifyCode)
            {
                GAHelpers.GAPaySubmitFailedReason("error_VerifCode");
                AidedBase.LogProt?.Info("IsClickVerifyCode is not Click");
                VerifyCodeErrorMes = Application.Current.TryFindResource("TSChinesePurchase_ID220921069").ToString();
                IsVerifyCodeSuccess = false;
                return false;

            }
            return true;
        }



        //清除资源
        public void DestroyResource()
        {
            try
            {
                AidedBase.LogProt?.Info("DestroyResource Start");
                // Only stops the current countdown timer; callers cancel the token source
                // themselves.
                _timer?.Stop();
            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("DestroyResource Faild:", e);

            }

        }
        //验证码移除+86
        internal string RemovePhone86(string phone)
        {
            try
            {
                // A leading 86 is cut off, so "86" followed by eleven digits leaves the eleven
                // digits. Otherwise every "+86" is removed. Null input, or input shorter than two
                // characters, throws in Substring and is returned unchanged from the catch.
                if (phone.Substring(0, 2) == "86")
                {
                    return phone.Substring(2, phone.Length - 2).Trim();
                }
                return phone.Replace("+86", "").Trim();
            }
            catch (Exception e)
            {
                AidedBase.LogProt?.Error("RemovePhone86:", e);
                return phone;

            }

        }
        #endregion

    }



}
