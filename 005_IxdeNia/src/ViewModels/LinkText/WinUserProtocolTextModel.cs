/*
 * Supplies bindable commands for the privacy policy and user agreement links; each only delegates
 * to TSChinesePurchaseInitHelper, and a new command object is built on every property read.
 */
using IxdeNia.Helpers;
using IxdeNia.Helpers.Context;

namespace IxdeNia.ViewModels.LinkText
{
    public class WinUserProtocolTextModel: ContextBase
    {
        #region RelayCommand
        public RelayCommand PrivacyPolicyWeb
        {
            get
            {
                return new RelayCommand(() =>
                {
                    TSChinesePurchaseInitHelper.PrivacyPolicy();
                });
            }
        }
        public RelayCommand UserAgreementWeb
        {
            get
            {
                return new RelayCommand(() =>
                {


                    TSChinesePurchaseInitHelper.UserAgreement();
                });
            }
        }
        #endregion
    }
}
