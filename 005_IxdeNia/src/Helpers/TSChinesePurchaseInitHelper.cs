using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using IxdeNia.Helpers.Context;
using IxdeNia.Models;
using IxdeNia.Services;

namespace IxdeNia.Helpers
{
    /// <summary>
    /// 宿主程序的设置入口与回调：先调用 InitPurchase（及需要时 InitPaymentEnv），再调用
    /// TSChinesePurchaseBaseHelper.ShowPurchaseDialog()
    /// </summary>
    public static class TSChinesePurchaseInitHelper
    {
        /// <summary>
        /// 反馈、官网购买、隐私政策、用户协议由宿主打开
        /// </summary>
        public static Action FeedBackHandler { get; set; }

        public static Action JumpWebBuyHandler { get; set; }

        public static Action PrivacyPolicyHandler { get; set; }

        public static Action UserAgreementHandler { get; set; }

        /// <summary>
        /// 统计事件 (分类, 事件, 标签) 交给宿主
        /// </summary>
        public static Action<string, string, string> GACollect { get; set; }

        /// <summary>
        /// 产品 pid、日志、默认同意政策与套餐选中方式
        /// </summary>
        public static void InitPurchase(int productMinPid, IPurchaseLogger logger = null, bool acceptTerms = false, bool comboIsCheckedType = false)
        {
            AidedBase.ProductMinPid = productMinPid;
            AidedBase.LogProt = logger;
            AidedBase.AcceptTerms = acceptTerms;
            AidedBase.ComboIsCheckedType = comboIsCheckedType;
            AidedBase.LogProt?.Info("IxdeNia InitPurchase pid:{0}", productMinPid);
            LoadResources();
        }

        /// <summary>
        /// 界面文字合并进应用程序资源（视图模型用 Application.Current.TryFindResource 读取）
        /// </summary>
        private static void LoadResources()
        {
            Uri source = new Uri("pack://application:,,,/IxdeNia;component/src/Resources/Strings.zh-CN.xaml");
            Collection<ResourceDictionary> merged = Application.Current.Resources.MergedDictionaries;
            if (!merged.Any(d => d.Source == source))
            {
                merged.Add(new ResourceDictionary { Source = source });
            }
        }

        /// <summary>
        /// 选择支付渠道。须在打开购买界面之前调用：接口地址在首次请求时确定。
        /// </summary>
        public static bool InitPaymentEnv(PaymentType paymentType)
        {
            switch (paymentType)
            {
                case PaymentType.Payment_360:
                    return SDK360_PayServer.InitializeEnv();
                case PaymentType.Payment_Evritra:
                    return Evritra_PayServer.InitializeEnv();
                default:
                    return true;
            }
        }

        /// <summary>
        /// 解密联想收银台私钥所用的 AES 密钥与向量
        /// </summary>
        public static void SetPayKey(string key, string iv)
        {
            AesHelper.Key = key;
            AesHelper.IV = iv;
        }

        internal static void FeedBack()
        {
            Invoke(FeedBackHandler, "FeedBack");
        }

        internal static void JumpWebBuy()
        {
            Invoke(JumpWebBuyHandler, "JumpWebBuy");
        }

        internal static void PrivacyPolicy()
        {
            Invoke(PrivacyPolicyHandler, "PrivacyPolicy");
        }

        internal static void UserAgreement()
        {
            Invoke(UserAgreementHandler, "UserAgreement");
        }

        private static void Invoke(Action handler, string name)
        {
            try
            {
                AidedBase.LogProt?.Info("TSChinesePurchaseInitHelper " + name);
                handler?.Invoke();
            }
            catch (Exception ex)
            {
                AidedBase.LogProt?.Error("TSChinesePurchaseInitHelper " + name, ex);
            }
        }
    }
}
