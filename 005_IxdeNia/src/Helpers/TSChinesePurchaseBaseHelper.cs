/*
 * Opens the product's modal purchase windows from static entry points: the main price-and-order
 * window, a combined-payment window backed by either a cart view model or a 360 payment view
 * model, an order-detail window and a link message form. Each window is owned by the application's
 * main window or a caller-supplied one, centered on it, hidden from the taskbar and given corner
 * radii from TSResourceResetHelper. Only the main purchase window is kept in a shared static
 * field. A second request while it is open therefore brings it forward instead of opening another,
 * and ClosePurchaseDialog can reach it. The dialog openers log failures instead of throwing,
 * except for the message form.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using IxdeNia.Models;
using IxdeNia.Services;
using IxdeNia.ViewModels;
using IxdeNia.Views;

namespace IxdeNia.Helpers
{
    public class TSChinesePurchaseBaseHelper
    {
        #region ========== 外部方法 ==========
        /// <summary>
        /// 调用对外购买界面
        /// </summary>
        public static void ShowPurchaseDialog()
        {
            // Passes true so the open counts as user-visible and is reported to analytics.
            ShowPurchaseDialog(true);
        }
        #endregion

        #region Field defined

        /// <summary>
        /// Holds the purchase window only while its modal ShowDialog is running. It is null before
        /// the first open and again after the window closes, and ShowPurchaseDialog uses that to
        /// choose between creating a window and activating the existing one.
        /// </summary>
        internal static PriceAndOrderCreationView _priceAndOrderCreationWindow;

        /// <summary>
        /// Backing value for PaymentType; it is written only inside the getter.
        /// </summary>
        private static  PaymentType _paymentType;
        #endregion

        #region Property defined
        /// <summary>
        /// 支付类型属性
        /// </summary>
        public static PaymentType PaymentType
        {
            get
            {
                // The getter re-evaluates on every read and 360 takes precedence over Evritra when
                // both environments report initialized; if neither is, the last value stored is
                // returned, which starts as the enum default.
                if (SDK360_PayServer.IsEnvInitialized)
                {
                    _paymentType = PaymentType.Payment_360;
                }
                else if (Evritra_PayServer.IsEnvInitialized)
                {
                    _paymentType = PaymentType.Payment_Evritra;
                }
                return _paymentType;
            }
            private set { }
        }
        #endregion
        #region ========== 内部方法 ==========
        /// <summary>
        /// 关闭外购买界面
        /// </summary>
        public static void ClosePurchaseDialog()
        {
            // Does nothing if no purchase window is open. Closing makes the pending ShowDialog in
            // ShowPurchaseDialog return, and that method then clears the field.
            if (_priceAndOrderCreationWindow != null)
            {
                _priceAndOrderCreationWindow.Close();
            }
        }

        /// <summary>
        /// 调用购买界面
        /// isGoShow : 比较特殊属性，用来判断是否是用户所看到的购买界面
        /// </summary>
        internal static void ShowPurchaseDialog(bool isGoShow)
        {
            try
            {

                // The start log and the show-counter initialization run on every call, even when
                // an existing window is only activated.
                Context.AidedBase.LogProt?.Info("======ShowPurchaseDialog Start=====");
                //定时记录购买界面弹跳次数
                BuyShowCountServer.InitServer(Context.AidedBase.ProductMinPid);
                //发送统计数据
                if (isGoShow)
                {
                    // Analytics fire only for user-facing opens and run before the window check,
                    // so a reactivation with isGoShow true is reported as well.
                    Context.GAHelpers.GAOpenBuyDialog();
                }
                if (_priceAndOrderCreationWindow == null)
                {
                    // The window and a fresh view model are built together, so each new open
                    // starts from new view-model state.
                    _priceAndOrderCreationWindow = new PriceAndOrderCreationView { DataContext = new PriceAndOrderCreationViewModel() };
                    _priceAndOrderCreationWindow.ShowInTaskbar = false;
                    _priceAndOrderCreationWindow.Owner = Application.Current.MainWindow;
                    _priceAndOrderCreationWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    Attibutes.CommonAttribute.SetCornerRadius(_priceAndOrderCreationWindow, TSResourceResetHelper.WinCornerRadius);
                    //TextboBoxCornerRadius、ButtonCornerRadius直接注入
                    Attibutes.CommonAttribute.SetTextboBoxCornerRadius(_priceAndOrderCreationWindow, TSResourceResetHelper.TextboBoxCornerRadius);
                    Attibutes.CommonAttribute.SetBtnCornerRadius(_priceAndOrderCreationWindow, TSResourceResetHelper.ButtonCornerRadius);

                    // ShowDialog blocks here until the window closes. Any reentrant call made
                    // meanwhile sees the non-null field and takes the Activate branch.
                    _priceAndOrderCreationWindow.ShowDialog();
                    // Clearing the field after close lets the next call build a fresh window.
                    _priceAndOrderCreationWindow = null;
                }
                else
                {
                    _priceAndOrderCreationWindow.Activate();
                }


            }
            catch (Exception ee)
            {
                // Exceptions from building or showing the window are logged and swallowed, so
                // callers get no signal of failure.
                Context.AidedBase.LogProt?.Error("ShowPurchaseDialog：", ee);
            }
        }

        /// <summary>
        /// 拆分合并支付
        /// </summary>
        internal static void ShowProductComboPayDialog(ShoppingCart cartmsg, List<PaymentMethod> payment)
        {
            try
            {
                Context.AidedBase.LogProt?.Info("ShowProductComboPayDialog Start");
                // Each call creates a new window and caches nothing, unlike the main purchase
                // window.
                var payView = new BuyProductComboPayView();
                // The view itself is handed to the view model along with the cart and the payment
                // methods.
                payView.DataContext = new BuyProductComboPayViewModel(cartmsg, payment, payView);
                payView.ShowInTaskbar = false;
                payView.Owner = Application.Current.MainWindow;
                payView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Attibutes.CommonAttribute.SetCornerRadius(payView, TSResourceResetHelper.WinCornerRadius);
                payView.ShowDialog();
            }
            catch (Exception ee)
            {
                Context.AidedBase.LogProt?.Error("ShowProductComboPayDialog：", ee);
            }
        }

        /// <summary>
        /// 360 api支付
        /// </summary>
        internal static void ShowProductComboPayDialog(string amount, string goodsName, string qrcode, string token)
        {
            try
            {
                Context.AidedBase.LogProt?.Info("ShowProductComboPayDialog Start");
                var payView = new BuyProductComboPayView();
                // Uses the same window type as the cart overload, but the view model receives the
                // amount, goods name, QR code and token strings as given.
                payView.DataContext = new SDK360PayViewModel(amount, goodsName, qrcode, token, payView);
                payView.ShowInTaskbar = false;
                payView.Owner = Application.Current.MainWindow;
                payView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                Attibutes.CommonAttribute.SetCornerRadius(payView, TSResourceResetHelper.WinCornerRadius);
                payView.ShowDialog();
            }
            catch (Exception ee)
            {
                Context.AidedBase.LogProt?.Error("ShowProductComboPayDialog：", ee);
            }
        }

        /// <summary>
        /// 购买成功
        /// </summary>
        internal static void ShowPayOrderInformationDialog(OrderInformation order)
        {
            try
            {
                Context.AidedBase.LogProt?.Info("ShowPayOrderInformationDialog Start");
                // Builds the order-detail window from the order, with the same owner, placement
                // and taskbar settings as the other dialogs.
                var payView = new ActivationAndOrderDetailView
                {
                    DataContext = new ActivationAndOrderDetailViewModel(order),
                    ShowInTaskbar = false,
                    Owner = Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                Attibutes.CommonAttribute.SetCornerRadius(payView, TSResourceResetHelper.WinCornerRadius);
                payView.ShowDialog();
            }
            catch (Exception ee)
            {
                Context.AidedBase.LogProt?.Error("ShowPayOrderInformationDialog：", ee);
            }
        }

        /// <summary>
        /// 链接关闭后提示
        /// </summary>
        internal static bool ShowMassageDialog(Window window, string select = "UserDealPrivacyPolicy")
        {
            // When the caller passes nothing, the default select value chooses the message
            // content.
            Context.AidedBase.LogProt?.Info("ShowMassageDialog Start " + select);
            var messageForm = new Views.LinkText.WinMessageForm
            {
                DataContext = new ViewModels.LinkText.WinMessageFormModel(select),
                ShowInTaskbar = false,
                Owner = window,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            Attibutes.CommonAttribute.SetCornerRadius(messageForm, TSResourceResetHelper.WinCornerRadius);
            // ShowDialog returns a nullable bool, and only an explicit true counts, so false or
            // null both yield false. Unlike the other openers, this method does not catch
            // exceptions.
            return messageForm.ShowDialog() == true;
        }
        /// <summary>
        /// 获取版本
        /// </summary>
        public static string GetIxdeNiaVersion()
        {
            try
            {
                // Reads the version of the assembly running this code and formats it as its
                // dot-separated components.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception ee)
            {
                Context.AidedBase.LogProt?.Error("GetIxdeNiaVersion：", ee);
                // If reading fails, the error is logged and a fixed version string is returned, so
                // callers still receive text.
                return "2.0.0.7";
            }
        }

        /// <summary>
        /// 校验信息
        /// </summary>
        public static string GetComputerInformation()
        {
            Context.AidedBase.LogProt?.Info("GetComputerInformation Data");
            // Leading and trailing whitespace is trimmed from the information text before it is
            // returned.
            return Context.AidedBase.ComputerInformation().Trim();
        }
        #endregion

    }
}
