/*
 * Builds the purchase-success window's data once from an OrderInformation, using empty strings
 * when the order or a field is null. It also offers commands to copy the registration code and to
 * close the window.
 */
using System;
using System.Windows;
using IxdeNia.Helpers.Context;
using IxdeNia.Models;

namespace IxdeNia.ViewModels
{
    /// <summary>
    /// 购买成功窗口：订单号、手机号与注册码（可复制）
    /// </summary>
    public class ActivationAndOrderDetailViewModel : ContextBase
    {
        private bool _isCopied;

        public ActivationAndOrderDetailViewModel(OrderInformation order)
        {
            OrderNumber = order?.CustomOid ?? "";
            Phone = order?.Phone ?? "";
            GoodsName = order?.GoodsName ?? "";
            // Only the first item's code is shown; no items gives an empty code and makes
            // HasRegCode false.
            RegCode = order?.Items != null && order.Items.Count > 0 ? order.Items[0].RegCode ?? "" : "";
        }

        public string OrderNumber { get; }

        public string Phone { get; }

        public string GoodsName { get; }

        public string RegCode { get; }

        public bool HasRegCode
        {
            get { return !string.IsNullOrEmpty(RegCode); }
        }

        public bool IsCopied
        {
            get { return _isCopied; }
            set
            {
                _isCopied = value;
                // Raised on every set, even when the value is unchanged.
                OnPropertyChanged("IsCopied");
            }
        }

        public RelayCommand CopyRegCode
        {
            get
            {
                // Each read creates a new command. A clipboard failure is logged and IsCopied
                // keeps its earlier value.
                return new RelayCommand(() =>
                {
                    try
                    {
                        Clipboard.SetText(RegCode);
                        IsCopied = true;
                    }
                    catch (Exception e)
                    {
                        AidedBase.LogProt?.Error("CopyRegCode:", e);
                    }
                });
            }
        }

        public RelayCommand<Window> WinClose
        {
            get
            {
                return new RelayCommand<Window>(p =>
                {
                    AidedBase.LogProt?.Info("ActivationAndOrderDetail Close");
                    // Closes the window passed as the command parameter.
                    p.Close();
                });
            }
        }
    }
}
