/*
 * Exposes two bindable commands for a window's bottom links, one opening feedback and one opening
 * web purchase, each only handing off to TSChinesePurchaseInitHelper; every property read builds a
 * fresh command.
 */
using IxdeNia.Helpers;
using IxdeNia.Helpers.Context;

namespace IxdeNia.ViewModels.LinkText
{
    public class WinButtomLinkTextModel: ContextBase
    {
        #region RelayCommand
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
        public RelayCommand WinJumpWebBuy
        {
            get
            {
                return new RelayCommand(() =>
                {
                    TSChinesePurchaseInitHelper.JumpWebBuy();
                });
            }
        }
        #endregion
    }
}
