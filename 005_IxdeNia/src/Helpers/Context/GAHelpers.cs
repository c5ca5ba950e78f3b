using System;
using System.Globalization;

namespace IxdeNia.Helpers.Context
{
    /// <summary>
    /// 购买界面统计：每个事件以 (分类, 事件, 标签) 交给宿主的 TSChinesePurchaseInitHelper.GACollect
    /// </summary>
    public static class GAHelpers
    {
        internal const string Category = "BuyFunction_CN";

        public static void GAOpenBuyDialog()
        {
            Send("OpenBuyDialog", "");
        }

        public static void GACloseBuyDialog(string label)
        {
            Send("CloseBuyDialog", label);
        }

        public static void GASelectPrivacy()
        {
            Send("SelectPrivacy", "");
        }

        public static void GADeselectPrivacy()
        {
            Send("DeselectPrivacy", "");
        }

        public static void GADiscountCodeClicks()
        {
            Send("DiscountCodeClicks", "");
        }

        public static void GAScrollLeftClicks()
        {
            Send("ScrollLeftClicks", "");
        }

        public static void GAScrollRightClicks()
        {
            Send("ScrollRightClicks", "");
        }

        public static void GAScrollDotsClicks()
        {
            Send("ScrollDotsClicks", "");
        }

        public static void GAWebSiteUrlClicksFromToast()
        {
            Send("WebSiteUrlClicksFromToast", "");
        }

        public static void GAGoodsDataLoadTime(DateTime start)
        {
            Send("GoodsDataLoadTime", Seconds(start));
        }

        public static void GAVerificationCodeClickCount()
        {
            Send("VerificationCodeClickCount", "");
        }

        public static void GAReasonOfGetVerifCodeFailed(string label)
        {
            Send("ReasonOfGetVerifCodeFailed", label);
        }

        public static void GAGetVerificationCodeFailed()
        {
            Send("GetVerificationCodeFailed", "");
        }

        public static void GAGetVerificationCodeSuc()
        {
            Send("GetVerificationCodeSuc", "");
        }

        public static void GAHttpSecurityToastTimes()
        {
            Send("HttpSecurityToastTimes", "");
        }

        public static void GAPaySubmitFailed()
        {
            Send("PaySubmitFailed", "");
        }

        public static void GAPaySubmitFailedReason(string label)
        {
            Send("PaySubmitFailedReason", label);
        }

        public static void GAPaySubmitSuc()
        {
            Send("PaySubmitSuc", "");
        }

        public static void GAPaySubmitTime(DateTime start)
        {
            Send("PaySubmitTime", Seconds(start));
        }

        public static void GAPayButtonClicks(string label)
        {
            Send("PayButtonClicks", label);
        }

        public static void GAPayFailedReason(string label)
        {
            Send("PayFailedReason", label);
        }

        public static void GAPaymentSuccessful()
        {
            Send("PaymentSuccessful", "");
        }

        public static void GAPayGoodsInfo(string label)
        {
            Send("PayGoodsInfo", label);
        }

        public static void GAPaymentMethodOfSuc(string label)
        {
            Send("PaymentMethodOfSuc", label);
        }

        public static void GAPaySucTime(DateTime start)
        {
            Send("PaySucTime", Seconds(start));
        }

        public static void GAPaymentTimeOut()
        {
            Send("PaymentTimeOut", "");
        }

        public static void GARefreshQRCode()
        {
            Send("RefreshQRCode", "");
        }

        public static void GAReloadQRCodeTime(DateTime start)
        {
            Send("ReloadQRCodeTime", Seconds(start));
        }

        public static void GAReturnButtonClicks(string label)
        {
            Send("ReturnButtonClicks", label);
        }

        public static void GABuyDialogShowCount(string label)
        {
            Send("BuyDialogShowCount", label);
        }

        /// <summary>
        /// 从 start 到现在的秒数，一位小数
        /// </summary>
        private static string Seconds(DateTime start)
        {
            return (DateTime.Now - start).TotalSeconds.ToString("F1", CultureInfo.InvariantCulture);
        }

        private static void Send(string action, string label)
        {
            try
            {
                TSChinesePurchaseInitHelper.GACollect?.Invoke(Category, action, label ?? "");
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("GAHelpers " + action, ex);
            }
        }
    }
}
